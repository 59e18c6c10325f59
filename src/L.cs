/*
 * Translates the messages raised by the shared code, which are written in German, for display. The
 * German text is also the lookup key, so a key must match the thrown text exactly, or T returns
 * the German unchanged. The check reads the current UI culture on every call, so changing the
 * culture takes effect on the next message. No caching happens.
 */
using System.Globalization;
namespace BionicRemote.Shared;
/// <summary>
/// Messages are written in German. A UI culture other than German gets the English text, and a text
/// the table lacks comes back as it is.
/// </summary>
public static class L
{
    /// <summary>
    /// The keys must match the German texts passed to T, character for character, including umlauts
    /// and punctuation.
    /// </summary>
    private static readonly Dictionary<string,string> English=new()
    {
        ["Die Datei ist keine unterstützte DeskMirror-Konfiguration (Version 1)."]="The file is not a supported connection configuration (version 1).",
        ["Server-/Clientkennung oder Konfigurationsstand fehlt."]="Server/client ID or configuration revision is missing.",
        ["Erwartet wird eine verschlüsselte Adresse wss://SERVER:PORT/session."]="An encrypted address wss://SERVER:PORT/session is expected.",
        ["Eine erreichbare IP-Adresse oder ein DNS-Name muss angegeben werden."]="A reachable IP address or DNS name must be given.",
        ["Server- und Clientname müssen 1 bis 100 Zeichen lang sein."]="Server and client names must be 1 to 100 characters long.",
        ["Zertifikatskennung oder Zugangsschlüssel ist ungültig."]="Certificate fingerprint or access key is invalid.",
        ["Die Konfigurationsdatei ist zu groß."]="The configuration file is too large.",
        ["Die Konfiguration ist leer."]="The configuration is empty.",
        ["Die Datei ist älter als die bereits importierte Konfiguration. Bitte eine aktuelle Datei verwenden."]="The file is older than the configuration already imported. Please use a current file.",
        ["Bitte nur einen Hostnamen oder eine IP-Adresse eingeben."]="Please enter only a host name or an IP address.",
        ["Bitte eine gültige öffentliche IP-Adresse oder einen DNS-Namen eintragen."]="Please enter a valid public IP address or DNS name.",
        ["Kein Bildschirm verfügbar."]="No screen available.",
        ["Bildschirmbild ist zu groß."]="Screen image is too large.",
    };
    /// <summary>
    /// Any culture whose two-letter language is "de" keeps the German, de-AT included. Under fr-FR,
    /// "Die Konfiguration ist leer." becomes "The configuration is empty.", and the unlisted
    /// "Unbekannt" comes back unchanged.
    /// </summary>
    public static string T(string text)=>CultureInfo.CurrentUICulture.TwoLetterISOLanguageName=="de"||!English.TryGetValue(text,out var english)?text:english;
}

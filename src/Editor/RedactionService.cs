/*
 * Decides whether a piece of text should be treated as sensitive by running a fixed sequence of
 * checks and returning true at the first hit. It looks for e-mail addresses, IBAN-shaped codes,
 * API keys with known prefixes, names after label words, and short runs of capitalized words that
 * look like a name. Digit runs that look like card numbers count only if they pass the Luhn
 * checksum. Long unbroken tokens count only if they mix character classes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Schnapp.Editor;

internal static partial class RedactionService
{
    /// <summary>
    /// The comparer ignores case, so any casing of a listed word vetoes a name. A single listed
    /// word among the parts makes LooksLikeStandaloneName return false.
    /// </summary>
    private static readonly HashSet<string> NameStopWords = new(System.StringComparer.OrdinalIgnoreCase)
    {
        "Der", "Die", "Das", "Und", "Oder", "Mit", "Für", "Von", "Bei", "Nach",
        "Über", "Sehr", "Geehrte", "Geehrter", "Geehrten", "Damen", "Herren",
        "Betreff", "Datum", "Rechnung", "Vertrag", "Anschrift", "Straße", "Postfach",
        "Deutschland", "Mail", "Telefon", "Fax", "Kunde", "Kundennummer",
        "Nummer", "Ort", "Firma", "Abteilung", "Team", "Support", "Info",
        "Kontakt", "Impressum", "Datenschutz", "Newsletter", "Login", "Passwort",
        "Konto", "Bank", "Steuernummer", "Vielen", "Dank", "Freundlichen",
        "Grüßen", "Hinweis", "Achtung", "Wichtig", "Vorname", "Nachname",
        "Name", "Adresse", "Gesamt", "Summe", "Betrag", "Zwischensumme",
        "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag", "Sonntag",
        "Januar", "Februar", "März", "April", "Mai", "Juni", "Juli", "August",
        "September", "Oktober", "November", "Dezember"
    };

    [GeneratedRegex(@"[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}")]
    private static partial Regex EmailRegex();

    [GeneratedRegex(@"\b[A-Z]{2}\d{2}[A-Z0-9]{10,30}\b")]
    private static partial Regex IbanRegex();

    /// <summary>
    /// Matches 13 to 19 digits, each optionally followed by one space or hyphen. These are only
    /// candidates; IsSensitive confirms them with a length check and Luhn.
    /// </summary>
    [GeneratedRegex(@"\b(?:\d[ -]?){13,19}\b")]
    private static partial Regex CardCandidateRegex();

    [GeneratedRegex(@"\b(?:sk-|ghp_|gho_|AKIA|xox[baprs]-)[A-Za-z0-9_-]{10,}\b")]
    private static partial Regex ApiKeyPrefixRegex();

    [GeneratedRegex(@"\b[A-Za-z0-9_-]{32,}\b")]
    private static partial Regex LongTokenRegex();

    /// <summary>
    /// A label keyword, then an optional colon or dash, then one to three capitalized words (each
    /// may be hyphenated) in group 1. Only IsMatch is used, so any hit counts.
    /// </summary>
    [GeneratedRegex(@"\b(?:Herr|Frau|Vorname|Nachname|Familienname|Name|Absender|Empf[äa]nger|Kontoinhaber|Unterschrift|Mieter|Vermieter|Patient|Versicherte[rn]?|Antragsteller|z\.?\s?Hd\.?)\b\s*[:\-]?\s*([A-ZÄÖÜ][a-zäöüß]+(?:-[A-ZÄÖÜ][a-zäöüß]+)?(?:\s+[A-ZÄÖÜ][a-zäöüß]+(?:-[A-ZÄÖÜ][a-zäöüß]+)?){0,2})")]
    private static partial Regex NameLabelRegex();

    [GeneratedRegex(@"^[A-ZÄÖÜ][a-zäöüß]+(-[A-ZÄÖÜ][a-zäöüß]+)?$")]
    private static partial Regex NameWordRegex();

    public static bool IsSensitive(string text)
    {
        // Null, empty or whitespace-only input returns false before any pattern runs.
        if (string.IsNullOrWhiteSpace(text)) return false;

        if (EmailRegex().IsMatch(text)) return true;

        if (IbanRegex().IsMatch(text)) return true;

        if (ApiKeyPrefixRegex().IsMatch(text)) return true;

        if (NameLabelRegex().IsMatch(text)) return true;

        if (LooksLikeStandaloneName(text)) return true;

        foreach (Match m in CardCandidateRegex().Matches(text))
        {
            // Drops the spaces and hyphens the candidate pattern allows, so only the digits are
            // counted and checksummed.
            string digits = new(m.Value.Where(char.IsDigit).ToArray());
            int len = digits.Length;
            if (len >= 13 && len <= 19 && PassesLuhn(digits))
            {
                return true;
            }
        }

        foreach (Match m in LongTokenRegex().Matches(text))
        {
            if (LooksLikeToken(m.Value)) return true;
        }

        return false;
    }

    private static bool LooksLikeStandaloneName(string text)
    {
        // Trailing punctuation is trimmed first, so "Ab Cd," splits into exactly two parts.
        string[] parts = text.Trim().TrimEnd('.', ',', ':', ';')
                             .Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        // Only two to four words qualify, so a single capitalized word never counts as a name.
        if (parts.Length < 2 || parts.Length > 4) return false;

        foreach (string p in parts)
        {
            // Every part must be a capitalized word, optionally hyphenated, and must not be a stop
            // word.
            if (!NameWordRegex().IsMatch(p)) return false;
            if (NameStopWords.Contains(p)) return false;
        }

        return true;
    }

    /// <summary>
    /// Works from the rightmost digit and doubles every second one, subtracting 9 when the result
    /// exceeds 9. The number passes when the sum is a multiple of 10. For "18": 8 plus 1×2 gives
    /// 10, so it passes.
    /// </summary>
    private static bool PassesLuhn(string digits)
    {
        int sum = 0;
        bool alt = false;
        for (int i = digits.Length - 1; i >= 0; i--)
        {
            int n = digits[i] - '0';
            if (alt)
            {
                n *= 2;
                if (n > 9) n -= 9;
            }
            sum += n;
            alt = !alt;
        }
        return sum % 10 == 0;
    }

    /// <summary>
    /// At least two of digit, upper-case and lower-case must appear. A 32-character all-lowercase
    /// word scores 1 and fails, while lowercase letters mixed with digits score 2 and pass. '_' and
    /// '-' count for no class.
    /// </summary>
    private static bool LooksLikeToken(string value)
    {
        bool hasDigit = value.Any(char.IsDigit);
        bool hasUpper = value.Any(char.IsUpper);
        bool hasLower = value.Any(char.IsLower);
        int score = (hasDigit ? 1 : 0) + (hasUpper ? 1 : 0) + (hasLower ? 1 : 0);
        return score >= 2;
    }
}

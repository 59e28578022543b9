/*
 * Converts a JSObject to compact JSON text and parses such text back by recursive descent, passing
 * one position by ref through every reader. ReadValue picks the string, object or bare-literal
 * reader from the first non-space character. Expect and SkipSpace move the position, and Expect
 * throws FormatException when the character it wants is missing. Values that are neither objects
 * nor bools are written as quoted strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.JScript;

/// <summary>
/// The JSON text of the packets both programs send. Encode writes a JSObject's members in the order
/// they were set; Decode reads an object as a JSObject, a quoted string as a string, and a bare
/// literal such as true, false or a number as its text. Empty, cut-off or trailing text throws.
/// </summary>
public class HallowJS
{
    /// <summary>
    /// Pairs of escape letter and result: each letter sits at an even index with its character
    /// right after it. For \n, IndexOf('n') is 10, which gives Escapes[11], a newline.
    /// </summary>
    private const string Escapes = "\"\"\\\\//b\bf\fn\nr\rt\t";

    public string Encode(JSObject obj)
    {
        StringBuilder text = new StringBuilder("{");
        foreach (KeyValuePair<string, object> member in obj.Members)
        {
            // Only "{" is in the builder before the first member, so a comma goes before the
            // second member and each later one.
            if (text.Length > 1) text.Append(',');
            text.Append(Quote(member.Key)).Append(':');
            if (member.Value is JSObject) text.Append(Encode((JSObject)member.Value));
            else if (member.Value is bool) text.Append((bool)member.Value ? "true" : "false");
            else text.Append(Quote(Convert.ToString(member.Value, CultureInfo.InvariantCulture)));
        }
        return text.Append('}').ToString();
    }

    private static string Quote(string text)
    {
        StringBuilder quoted = new StringBuilder("\"");
        foreach (char c in text)
        {
            if (c == '"' || c == '\\') quoted.Append('\\').Append(c);
            else if (c < ' ') quoted.Append("\\u").Append(((int)c).ToString("x4"));
            else quoted.Append(c);
        }
        return quoted.Append('"').ToString();
    }

    public object Decode(string text)
    {
        int pos = 0;
        object value = ReadValue(text, ref pos);
        SkipSpace(text, ref pos);
        // Only whitespace may follow the value. In {"CMD":"LOGIN"}} the value ends at the first },
        // so pos stops short of the end.
        if (pos != text.Length) throw new FormatException("Unexpected text at " + pos);
        return value;
    }

    private static object ReadValue(string text, ref int pos)
    {
        SkipSpace(text, ref pos);
        if (pos < text.Length && text[pos] == '"') return ReadString(text, ref pos);
        if (pos < text.Length && text[pos] == '{')
        {
            JSObject obj = new JSObject();
            pos++;
            SkipSpace(text, ref pos);
            if (pos < text.Length && text[pos] == '}')
            {
                pos++;
                return obj;
            }
            // Each pass reads a name, a colon and a value, then continues at , or stops at }. A
            // comma just before } throws in ReadString, which wants a quote, and a repeated name
            // overwrites the earlier value.
            do
            {
                string name = ReadString(text, ref pos);
                Expect(text, ref pos, ":");
                obj[name] = ReadValue(text, ref pos);
            }
            while (Expect(text, ref pos, ",}") == ',');
            return obj;
        }
        // Anything else is read as a run of letters, digits, +, - and . and kept as text, so true
        // gives the string "true". An empty run, as with empty input, throws.
        int start = pos;
        while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || "+-.".IndexOf(text[pos]) >= 0)) pos++;
        if (pos == start) throw new FormatException("Expected a value at " + pos);
        return text.Substring(start, pos - start);
    }

    private static string ReadString(string text, ref int pos)
    {
        Expect(text, ref pos, "\"");
        StringBuilder value = new StringBuilder();
        while (true)
        {
            if (pos >= text.Length) throw new FormatException("Unterminated string");
            char c = text[pos++];
            if (c == '"') return value.ToString();
            if (c == '\\')
            {
                if (pos >= text.Length) throw new FormatException("Unterminated string");
                c = text[pos++];
                if (c == 'u')
                {
                    if (pos + 4 > text.Length) throw new FormatException("Unterminated string");
                    c = (char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber);
                    pos += 4;
                }
                else
                {
                    int escape = Escapes.IndexOf(c);
                    // An odd index is a result character rather than an escape letter, such as a
                    // raw tab after the backslash, so it is refused.
                    if (escape < 0 || escape % 2 == 1) throw new FormatException("Bad escape at " + pos);
                    c = Escapes[escape + 1];
                }
            }
            value.Append(c);
        }
    }

    private static char Expect(string text, ref int pos, string allowed)
    {
        SkipSpace(text, ref pos);
        if (pos >= text.Length || allowed.IndexOf(text[pos]) < 0) throw new FormatException("Expected one of " + allowed + " at " + pos);
        return text[pos++];
    }

    private static void SkipSpace(string text, ref int pos)
    {
        while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
    }
}

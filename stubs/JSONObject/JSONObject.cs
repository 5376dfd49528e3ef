// Stand-in for the Unity "JSONObject" JSON library (global namespace); a small JSON parser and printer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public string str;
    public float n;
    public bool b;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();

    public JSONObject()
    {
    }

    public JSONObject(Type t)
    {
        type = t;
    }

    public JSONObject(float f)
    {
        type = Type.NUMBER;
        n = f;
    }

    /// <summary>
    /// Parses JSON text; text that is not JSON gives a NULL node.
    /// </summary>
    public JSONObject(string json)
    {
        object value;
        try
        {
            value = Parser.Parse(json);
        }
        catch (FormatException)
        {
            return;
        }
        Fill(value);
    }

    public int Count
    {
        get { return list.Count; }
    }

    public JSONObject this[int index]
    {
        // An index at or past Count throws here, unlike JSONObject, whose indexer gives null for
        // it.
        get { return list[index]; }
    }

    public JSONObject this[string name]
    {
        get { return GetField(name); }
        set
        {
            int index = keys.IndexOf(name);
            if (index >= 0 && type == Type.OBJECT)
            {
                list[index] = value;
            }
            else
            {
                AddField(name, value);
            }
        }
    }

    /// <summary>
    /// An array with no elements; a NULL node counts too, as callers use it before iterating list.
    /// </summary>
    public bool IsEmptyArray()
    {
        return list.Count == 0 && (type == Type.ARRAY || type == Type.NULL);
    }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT || name == null)
        {
            return null;
        }
        int index = keys.IndexOf(name);
        return index >= 0 ? list[index] : null;
    }

    public bool HasField(string name)
    {
        return GetField(name) != null;
    }

    public void AddField(string name, string val)
    {
        JSONObject obj = new JSONObject(Type.STRING);
        obj.str = val;
        AddField(name, obj);
    }

    public void AddField(string name, int val)
    {
        AddField(name, new JSONObject((float)val));
    }

    private void AddField(string name, JSONObject obj)
    {
        // Only a NULL node becomes an object here, unlike JSONObject, which makes any node that is
        // not an object into one.
        if (type == Type.NULL)
        {
            type = Type.OBJECT;
        }
        keys.Add(name);
        list.Add(obj);
    }

    /// <summary>
    /// JSON object to Dictionary; arrays become List&lt;object&gt;, integers long, other numbers double.
    /// Null when the text is not a JSON object.
    /// </summary>
    public static Dictionary<string, object> Deserialize(string json)
    {
        try
        {
            return Parser.Parse(json) as Dictionary<string, object>;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    public string print()
    {
        StringBuilder sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    public override string ToString()
    {
        return print();
    }

    private void Fill(object value)
    {
        if (value == null)
        {
            type = Type.NULL;
        }
        else if (value is string)
        {
            type = Type.STRING;
            str = (string)value;
        }
        else if (value is bool)
        {
            type = Type.BOOL;
            b = (bool)value;
        }
        else if (value is long)
        {
            type = Type.NUMBER;
            n = (long)value;
        }
        else if (value is double)
        {
            type = Type.NUMBER;
            n = (float)(double)value;
        }
        else if (value is Dictionary<string, object>)
        {
            type = Type.OBJECT;
            foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
            {
                JSONObject child = new JSONObject();
                child.Fill(pair.Value);
                keys.Add(pair.Key);
                list.Add(child);
            }
        }
        else
        {
            type = Type.ARRAY;
            foreach (object item in (List<object>)value)
            {
                JSONObject child = new JSONObject();
                child.Fill(item);
                list.Add(child);
            }
        }
    }

    private void Print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING:
                PrintString(sb, str ?? string.Empty);
                break;
            case Type.NUMBER:
                if (n == Math.Floor(n) && Math.Abs(n) < 1e15f)
                {
                    sb.Append(((long)n).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
                }
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            case Type.OBJECT:
                sb.Append('{');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    PrintString(sb, keys[i]);
                    sb.Append(':');
                    list[i].Print(sb);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    list[i].Print(sb);
                }
                sb.Append(']');
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    private static void PrintString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < ' ')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        sb.Append('"');
    }

    /// <summary>
    /// Recursive-descent JSON reader giving Dictionary / List / string / long / double / bool / null.
    /// </summary>
    private class Parser
    {
        private readonly string m_text;
        private int m_pos;

        private Parser(string text)
        {
            m_text = text;
        }

        public static object Parse(string text)
        {
            if (text == null)
            {
                throw new FormatException("null JSON text");
            }
            Parser parser = new Parser(text);
            object value = parser.ReadValue();
            parser.SkipWhite();
            if (parser.m_pos != text.Length)
            {
                throw new FormatException("Unexpected text after JSON value at " + parser.m_pos);
            }
            return value;
        }

        private void SkipWhite()
        {
            while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
            {
                m_pos++;
            }
        }

        private char Peek()
        {
            SkipWhite();
            if (m_pos >= m_text.Length)
            {
                throw new FormatException("Unexpected end of JSON text");
            }
            return m_text[m_pos];
        }

        private void Expect(char c)
        {
            if (Peek() != c)
            {
                throw new FormatException("Expected '" + c + "' at " + m_pos);
            }
            m_pos++;
        }

        private object ReadValue()
        {
            char c = Peek();
            switch (c)
            {
                case '{': return ReadObject();
                case '[': return ReadArray();
                case '"': return ReadString();
                case 't': ReadWord("true"); return true;
                case 'f': ReadWord("false"); return false;
                case 'n': ReadWord("null"); return null;
                default:
                    if (c == '-' || (c >= '0' && c <= '9'))
                    {
                        return ReadNumber();
                    }
                    throw new FormatException("Unexpected '" + c + "' at " + m_pos);
            }
        }

        private void ReadWord(string word)
        {
            if (string.CompareOrdinal(m_text, m_pos, word, 0, word.Length) != 0)
            {
                throw new FormatException("Expected " + word + " at " + m_pos);
            }
            m_pos += word.Length;
        }

        private Dictionary<string, object> ReadObject()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            Expect('{');
            if (Peek() == '}')
            {
                m_pos++;
                return result;
            }
            while (true)
            {
                if (Peek() != '"')
                {
                    throw new FormatException("Expected a key at " + m_pos);
                }
                string key = ReadString();
                Expect(':');
                result[key] = ReadValue();
                char c = Peek();
                m_pos++;
                if (c == '}')
                {
                    return result;
                }
                if (c != ',')
                {
                    throw new FormatException("Expected ',' or '}' at " + (m_pos - 1));
                }
            }
        }

        private List<object> ReadArray()
        {
            List<object> result = new List<object>();
            Expect('[');
            if (Peek() == ']')
            {
                m_pos++;
                return result;
            }
            while (true)
            {
                result.Add(ReadValue());
                char c = Peek();
                m_pos++;
                if (c == ']')
                {
                    return result;
                }
                if (c != ',')
                {
                    throw new FormatException("Expected ',' or ']' at " + (m_pos - 1));
                }
            }
        }

        private string ReadString()
        {
            Expect('"');
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                if (m_pos >= m_text.Length)
                {
                    throw new FormatException("Unterminated string");
                }
                char c = m_text[m_pos++];
                if (c == '"')
                {
                    return sb.ToString();
                }
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (m_pos >= m_text.Length)
                {
                    throw new FormatException("Unterminated string");
                }
                char e = m_text[m_pos++];
                switch (e)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (m_pos + 4 > m_text.Length
                            || !int.TryParse(m_text.Substring(m_pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            throw new FormatException("Bad \\u escape at " + m_pos);
                        }
                        sb.Append((char)code);
                        m_pos += 4;
                        break;
                    default:
                        throw new FormatException("Bad escape at " + m_pos);
                }
            }
        }

        private object ReadNumber()
        {
            int start = m_pos;
            bool integral = true;
            if (m_text[m_pos] == '-')
            {
                m_pos++;
            }
            while (m_pos < m_text.Length)
            {
                char c = m_text[m_pos];
                if (c == '.' || c == 'e' || c == 'E' || c == '+' || c == '-')
                {
                    integral = false;
                }
                else if (c < '0' || c > '9')
                {
                    break;
                }
                m_pos++;
            }
            string s = m_text.Substring(start, m_pos - start);
            long l;
            if (integral && long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
            {
                return l;
            }
            double d;
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                throw new FormatException("Bad number at " + start);
            }
            return d;
        }
    }
}

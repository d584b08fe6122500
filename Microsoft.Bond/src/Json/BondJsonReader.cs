/*
 * Splits a JSON byte stream into tokens for Bond's JSON reading: braces, brackets, colons, commas
 * and strings, with // line comments skipped. A one-character lookahead held in m_charBuf lets
 * whitespace and comments be peeked without losing the next significant character. Callers look at
 * the current token with GetCurrentToken and consume it with Advance, which makes the next look
 * read a new token. Malformed input raises a ProtocolException.
 */
namespace Microsoft.Bond.Json
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Globalization;

    /// <summary>
    /// Holds the kind and the text of the most recently read token. Because it is a struct, the
    /// copy made by the clone constructor is independent.
    /// </summary>
    struct Token  // currently one allocation per token
    {
        string m_str;
        TokenType m_type;

        public TokenType GetType()
        {
            return m_type;
        }

        public string GetString()
        {
            return m_str;
        }

        public void Set(TokenType type, string str)
        {
            this.m_type = type;
            this.m_str = str;
        }
    }

    class Tokenizer
    {
        delegate bool GetNextCharacter(out char ch);

        /// <summary>
        /// Marks m_charBuf as empty; -1 is outside the range 0 to 255 of a byte stored as int.
        /// </summary>
        const int NoChar = -1;
        Stream m_buf;
        Token m_token;
        /// <summary>
        /// Holds a character read ahead by PeekChar and not yet consumed; GetNextChar returns it
        /// before reading the stream.
        /// </summary>
        int m_charBuf;

        public Tokenizer(Stream input)
        {
            m_buf = input;
            m_charBuf = NoChar;
        }

        // clone constructor
        public Tokenizer(Tokenizer other, Stream input)
        {
            // Copies the lookahead character and the current token so the new tokenizer continues
            // from the same point while reading from input.
            m_buf = input;
            m_charBuf = other.m_charBuf;
            m_token = other.m_token;
        }

        public bool HasMoreTokens()
        {
            SkipWhiteSpaces();
            return !EndOfBuffer();
        }

        /// <summary>
        /// Once EndOfData is reached it is returned on every later call without touching the
        /// stream.
        /// </summary>
        public Token GetNextToken()
        {
            if (m_token.GetType() == TokenType.EndOfData)
            {
                return m_token;
            }

            ReadToken();
            return m_token;
        }

        /// <summary>
        /// Reads lazily: after Advance the token type is None, so the next call here reads a fresh
        /// token.
        /// </summary>
        public Token GetCurrentToken()
        {
            if (m_token.GetType() == TokenType.None)
            {
                GetNextToken();
            }

            return m_token;
        }

        public TokenType GetCurrentTokenType()
        {
            return GetCurrentToken().GetType();
        }

        public void Advance()
        {
            m_token.Set(TokenType.None, "");
        }

        void ReadToken()
        {
            char ch;
            // The loop is needed because a comment yields no token; after skipping one, whitespace
            // and the next character are read again.
            for (; ; )
            {
                SkipWhiteSpaces();

                if (!GetNextChar(out ch))
                {
                    m_token.Set(TokenType.EndOfData, "");
                    break;
                }

                if (HandleChar(ch))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns false only for comments, so ReadToken keeps looking. Any other unlisted
        /// character, including digits and letters, raises an error.
        /// </summary>
        bool HandleChar(char ch)
        {
            bool exitLoop = true;

            switch (ch)
            {
            case '{':
                m_token.Set(TokenType.ObjectStart, "{");
                break;

            case '}':
                m_token.Set(TokenType.ObjectEnd, "}");
                break;

            case '[':
                m_token.Set(TokenType.ArrayStart, "[");
                break;

            case ']':
                m_token.Set(TokenType.ArrayEnd, "]");
                break;

            case ':':
                m_token.Set(TokenType.Colon, ":");
                break;
                
            case ',':
                m_token.Set(TokenType.Comma, ",");
                break;

            case '"':
                ReadString();
                break;

            case '/':
                exitLoop = false;
                SkipComment();
                break;

            default:
                RaiseError("Unknow char: " + ch);
                break;
            }

            return exitLoop;
        }

        void ReadString()
        {
            // Works in two passes. The raw bytes up to the closing quote are gathered first and
            // decoded as UTF-8, then escape sequences are resolved on the decoded characters.
            var utf8 = new List<byte>();

            char ch = '\0';

            // Read UTF-8 encoded buffer first
            while (GetNextChar(out ch) && '"' != ch)
            {
                utf8.Add((byte)ch);

                // Include escaped char in utf8 buffer
                // Will be handled in the second pass
                if ('\\' == ch && GetNextChar(out ch))
                {
                    // Keeping the character after a backslash stops an escaped quote from ending
                    // the string. Example: the input a\"b" collects a, \, ", b, and the second
                    // pass yields a"b.
                    utf8.Add((byte)ch);
                }
            }

            // The loop also ends at end of stream, which leaves ch as something other than a
            // quote.
            if ('"' != ch)
            {
                RaiseError("Unterminated string");
                return; // code analysis can't figure out that RaiseError never returns
            }

            // Convert UTF-8 buffer to UTF-16
            var str = Encoding.UTF8.GetString(utf8.ToArray());

            var i = 0;

            // Supplies characters from the decoded string, so the escape readers work on it rather
            // than on the stream.
            GetNextCharacter nextChar = delegate(out char c)
            {
                if (i < str.Length)
                {
                    c = str[i++];
                    return true;
                }
                
                c = '\0';
                return false;
            };

            var out_str = new StringBuilder();
            
            while (nextChar(out ch))
            {
                if ('\\' == ch)
                {
                    ReadEscapeSequence(out_str, nextChar);
                }
                else
                {
                    out_str.Append(ch);
                }
            }

            m_token.Set(TokenType.String, out_str.ToString());
        }

        void ReadEscapeSequence(StringBuilder buf, GetNextCharacter GetNextChar)
        {
            char ch;
            if (!GetNextChar(out ch))
            {
                RaiseError("Invalid escape sequence");
                return; // code analysis can't figure out that RaiseError never returns
            }

            switch (ch)
            {
            case '"':
                buf.Append('"');
                break;

            case '\\':
                buf.Append('\\');
                break;

            case '/':
                buf.Append('/');
                break;

            case 'b':
                buf.Append('\b');
                break;

            case 'f':
                buf.Append('\f');
                break;

            case 'n':
                buf.Append('\n');
                break;

            case 'r':
                buf.Append('\r');
                break;

            case 't':
                buf.Append('\t');
                break;

            case 'u':
                ReadUnicode(buf, GetNextChar);
                break;

            default:
                RaiseError("Invalid escape char: " + ch);
                break;
            }
        }

        void ReadUnicode(StringBuilder buf, GetNextCharacter GetNextChar)
        {
            var unicode = 0u;

            for (int i = 0; i < 4; i++)
            {
                char ch;
                if (!GetNextChar(out ch))
                {
                    RaiseError("Can't read unicode escape sequence");
                    return;
                }
                unicode <<= 4;
                unicode |= FromHexChar(ch);
            }

            buf.Append(Convert.ToChar(unicode));
        }

        void SkipComment()
        {
            // starting comment char '/'
            char ch = '\0';
            if (!GetNextChar(out ch))
            {
                RaiseError("Expecting comment, got end of buffer.");
                return;
            }

            if ('/' != ch)
            {
                RaiseError("Unexpected char instead of comment: " + ch);
                return;
            }

            // Peeking stops at the newline without consuming it, and the whitespace skip removes
            // it before the next token. Only // comments are accepted.
            while (PeekChar(out ch) && '\n' != ch)
            {
                GetNextChar(out ch);
            }
        }

        static uint FromHexChar(char ch)
        {
            if ('0' <= ch && ch <= '9')
            {
                return (uint)(ch - '0');
            }

            // Normalize to lowercase
            ch = char.ToLower(ch, CultureInfo.InvariantCulture);

            // After lowering, both 'B' and 'b' map to 11.
            if ('a' <= ch && ch <= 'f')
            {
                return (uint)(ch - 'a' + 10);
            }

            RaiseError("Invalid hex char: " + ch);
            return 0;
        }

        bool GetNextChar(out char ch)
        {
            // A character saved by PeekChar is consumed first.
            if (NoChar != m_charBuf)
            {
                ch = (char)m_charBuf;
                m_charBuf = NoChar;
                return true;
            }

            ch = '\0';
            if (EndOfBuffer())
            {
                return false;
            }

            // The stream byte is used as a char directly, so each byte above 127 becomes its own
            // char; ReadString turns these back into bytes before UTF-8 decoding.
            ch = (char)m_buf.ReadByte();

            return true;
        }

        bool PeekChar(out char ch)
        {
            ch = '\0';

            if (NoChar != m_charBuf)
            {
                ch = (char)m_charBuf;
                return true;
            }

            if (EndOfBuffer())
            {
                return false;
            }

            ch = (char)m_buf.ReadByte();
            m_charBuf = ch;

            return true;
        }

        void SkipWhiteSpaces()
        {
            char ch = '\0';
            while (PeekChar(out ch) && Char.IsWhiteSpace(ch))
            {
                GetNextChar(out ch);
            }
        }

        bool EndOfBuffer()
        {
            // Depends on the stream supporting Position and Length. A pending lookahead character
            // means data remains.
            return NoChar == m_charBuf && m_buf.Position >= m_buf.Length;
        }

        /// <summary>
        /// Always throws, so the returns after its calls are never reached.
        /// </summary>
        static void RaiseError(string msg)
        {
            throw new ProtocolException(msg);
        }
    }
}

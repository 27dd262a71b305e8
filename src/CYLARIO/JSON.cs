/*
 * Parses JSON-like text into a tree of JArray and JObject nodes and writes that tree back out as
 * JSON text. Parse finds the first '{' or '['. Each node's ParseCode then walks the characters
 * with a small state machine, calls ReadString for quoted text, and recurses into a new node for
 * every nested bracket; the child records the index of its closing bracket in IEnd, and the parent
 * resumes scanning from there. Every scalar is kept as a string, array elements go in ArrayData,
 * and object members go in Data as ordered SO pairs found by linear search. A node that never
 * reaches its closing bracket keeps IEnd at 0, usually with a message in Error, and Parse still
 * returns it. ToString on either node rebuilds the text through GetJsonValue and ToJs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;


namespace CYLARIO
{
    /// <summary>
    /// Base of both node kinds. A JArray behaves as a list whose keys are positions, and a JObject
    /// as an ordered key map that is case-insensitive by default.
    /// </summary>
    [Serializable]
    public abstract class JSON:IDictionary,ICollection,IEnumerable
    {
        /// <summary>
        /// Elements of a JArray in text order. A nested array or object is stored as its JArray or
        /// JObject node, and every other element as a string.
        /// </summary>
        public List<Object> ArrayData;
        /// <summary>
        /// Pairs of a JObject in the order their keys were first set. The indexer setter replaces a
        /// matching entry instead of adding a second one.
        /// </summary>
        public List<SO> Data;
        public bool IsArray;
        /// <summary>
        /// When true, JObject lookups, Remove and Contains compare keys exactly. When false, the
        /// default, they compare after ToLower, so "Name" and "name" are one key. Nodes built by
        /// Parse always keep the default, because ParseCode runs inside Parse before a caller can
        /// set it.
        /// </summary>
        public bool IsBigSmall;
        /// <summary>
        /// Set when scanning meets malformed text or a nested node fails. A failed child's value is
        /// copied up, even when the child left it unset.
        /// </summary>
        public String Error;
        /// <summary>
        /// Indexes in the parsed text of the node's opening and closing bracket. IEnd stays 0 until
        /// the closing bracket is read, and parents treat IEnd &gt; 0 as success; a closing bracket
        /// always follows the opening one, so it can never be at index 0.
        /// </summary>
        public int IStart, IEnd;

        /// <summary>
        /// Parse searches for the first of these characters to pick the node kind.
        /// </summary>
        public static char[] JsonOrArrayStart = { '{', '[' };

        /// <summary>
        /// Code[iStart] must be the opening bracket. Scanning starts one character later and stops
        /// at the matching closing bracket, whose index is stored in IEnd.
        /// </summary>
        public abstract void ParseCode(ref string Code, int iStart);
        public abstract Int32 Count { get; }
        /// <summary>
        /// The underlying list itself, not a copy: ArrayData for a JArray, Data for a JObject.
        /// </summary>
        public abstract object ObjectData { get; }
        public abstract Object this[int index]
        {
            get;
            set;
        }
        /// <summary>
        /// A JArray reads the string key as a position, and a JObject looks it up by name.
        /// </summary>
        public abstract Object this[String key]
        {
            get;
            set;
        }
        public abstract void CopyTo(Array array, Int32 arrayIndex);
        public abstract void Clear();
        public abstract void Remove(Object key);
        public abstract Boolean Contains(Object key);
        public abstract void Add(Object key, Object value);
        public abstract ICollection Keys { get; }
        public abstract ICollection Values { get; }
        /// <summary>
        /// Items are SO pairs. For a JArray, the keys are the element positions written as strings.
        /// </summary>
        public abstract IDictionaryEnumerator GetEnumerator();

        /// <summary>
        /// Any text before the first bracket is skipped, and text after the node's closing bracket
        /// is ignored, so "x=[1]" gives a JArray holding "1". A node is returned even when parsing
        /// failed, so check IEnd and Error.
        /// </summary>
        public static JSON Parse(String code)
        {
            // Fewer than two characters cannot hold an opening and a closing bracket, so such text
            // returns null without scanning.
            if (code == null || code.Length < 2) return null;
            Int32 i = code.IndexOfAny(JsonOrArrayStart);
            if (i == -1) return null;
            if (code[i] == '{')
            {
                JObject j = new JObject();
                j.ParseCode(ref code, i);
                return j;
            }
            else if (code[i] == '[')
            {
                JArray j = new JArray();
                j.ParseCode(ref code, i);
                return j;
            }
            return null;
        }
        /// <summary>
        /// Turns any key into a string by concatenation, so a null key becomes the empty string. A
        /// JObject then returns null or ignores the set, while a JArray uses element 0, because
        /// ToInt falls back to 0.
        /// </summary>
        public virtual object this[object key]
        {
            get
            {
                return this[key + String.Empty];
            }
            set
            {
                this[key + String.Empty] = value;
            }
        }

        public virtual bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public virtual bool IsFixedSize
        {
            get
            {
                return false;
            }
        }
   
        /// <summary>
        /// IsSynchronized is false. The node itself is offered as the lock object for callers that
        /// lock on their own.
        /// </summary>
        public virtual Object SyncRoot
        {
            get
            {
                return this;
            }
        }

        public virtual Boolean IsSynchronized
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Writes one value as JSON text by matching its runtime type. Nested nodes write
        /// themselves through ToString, so a whole tree is written recursively.
        /// </summary>
        public static string GetJsonValue(object v)
        {
            // Null writes as an empty quoted string, so a null value reads back as "" and not as
            // null.
            if (v == null) return "\"\"";
            // Matching uses the short type name without namespace, lower-cased; for example Int32
            // becomes "int32".
            String tn = v.GetType().Name.ToLower();
            // String values are escaped with ToJs, so embedded quotes or backslashes read back.
            if (tn == "string")
                return "\"" + ToJs((String)v) + "\"";
            else if (tn == "boolean")
                return ((bool)v ? "true" : "false");
            else if (tn == "datetime")
                return "\"" + ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss") + "\"";
            else if (tn == "jarray" || tn == "jobject")
                return v + String.Empty;
            else if (tn == "int32" || tn == "double" ||
                tn == "int64" || tn == "decimal" ||
                tn == "single" || tn == "sbyte" ||
                tn == "int16" || tn == "uint32" ||
                tn == "uint64" || tn == "uint16")
            {
                // Numbers use the invariant culture, so a double always has a dot as the decimal
                // separator.
                return Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            }
            // Any type not matched above, such as char, byte or Guid, is quoted from its ToString
            // without passing through ToJs.
            return "\"" + v + "\"";
        }
        #region IEnumerable 成员

        /// <summary>
        /// IsArray picks the list. It is set only in the constructors; changed by hand, it picks a
        /// list that the type never fills.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            if (this.IsArray)
                return this.ArrayData.GetEnumerator();
            else
                return this.Data.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Escapes backslash, double quote, apostrophe and the control characters listed below, and
        /// copies every other character as is; \v and \x1B pass through unescaped. For example a"b
        /// becomes a\"b. Null or empty input returns null, which the callers' string concatenation
        /// writes as nothing.
        /// </summary>
        public static String ToJs(String ss)
        {
            if (ss == null || ss.Length < 1) return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ss.Length; i++)
            {
                char c = ss[i];
                switch (c)
                {
                    // The backslash must be doubled so that ReadString does not take the following
                    // text as an escape. For example, the text C:\x41 is written as C:\\x41;
                    // undoubled, it would read back as C:A.
                    case '\\': sb.Append("\\\\"); continue;
                    // One backslash and the letter, the escapes that ReadString reads back.
                    case '\b': sb.Append("\\b"); continue;
                    case '\a': sb.Append("\\a"); continue;
                    case '\f': sb.Append("\\f"); continue;
                    case '\r': sb.Append("\\r"); continue;
                    case '\n': sb.Append("\\n"); continue;
                    case '\0': sb.Append("\\0"); continue;
                    case '\t': sb.Append("\\t"); continue;
                    // The apostrophe is escaped too, because ReadString also accepts strings
                    // quoted with apostrophes.
                    case '\'': sb.Append("\\'"); continue;
                    case '"': sb.Append("\\\""); continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
        public static char[] H16Chars = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', 'a', 'b', 'c', 'd', 'e', 'f', 'A', 'B', 'C', 'D', 'E', 'F' };


        /// <summary>
        /// Reads one token at istart after skipping whitespace. A token opened by ' or " runs to
        /// the same quote character, with its escapes decoded, and count covers istart through the
        /// closing quote. Any other token runs up to the next whitespace, punctuation or symbol,
        /// which is not included, and is returned trimmed. If the text ends first, count is -1 and
        /// the result is empty. For example, ["ab"] with istart 1 gives "ab" and count 4.
        /// </summary>
        public static String ReadString(ref String str, int istart, out int count)
        {
            // Index of the first non-whitespace character at or after istart. The parsers only
            // call this with istart on a quote, so there ics equals istart.
            int ics = -1;
            for (int i = istart; i < str.Length; i++)
            {
                if (ics < 0 && !char.IsWhiteSpace(str[i]))
                {
                    ics = i;
                    break;
                }
            }
            char c1 = str[ics];
            StringBuilder sb = new StringBuilder(15);
            // Only the opening quote character closes the string, so an apostrophe inside a
            // double-quoted string needs no escape.
            if (c1 == '\'' || c1 == '"')
            {
                for (int k = ics + 1; k < str.Length; k++)
                {
                    char c = str[k];
                    if (c == c1)
                    {
                        // Counted from istart, not from ics, so a caller that sets i = istart +
                        // count - 1 lands on the closing quote.
                        count = k - istart + 1;
                        return sb.ToString();
                    }
                    if (c == '\\')
                    {
                        // A backslash as the last character ends the scan with count -1, the same
                        // as an unclosed string.
                        if (k >= str.Length - 1) break;
                        char c2 = str[k + 1];
                        // b says whether the escape was decoded. When it is false, only the
                        // backslash is kept, and the next character is read as ordinary text on
                        // the following pass, so an unknown escape such as \q stays \q.
                        var b = true;
                        switch (c2)
                        {
                            // Each decoded escape moves k onto the escaped character, and the
                            // loop's own k++ then steps past it.
                            case '\'': sb.Append(c2); k++; break;
                            case '"': sb.Append(c2); k++; break;
                            case '\\': sb.Append(c2); k++; break;
                            case '/': sb.Append(c2); k++; break;
                            case '}': sb.Append(c2); k++; break;
                            case ')': sb.Append(c2); k++; break;
                            case '(': sb.Append(c2); k++; break;
                            case '0': sb.Append('\0'); k++; break;
                            case 'a': sb.Append('\a'); k++; break;
                            case 'b': sb.Append('\b'); k++; break;
                            case 't': sb.Append('\t'); k++; break;
                            case 'r': sb.Append('\r'); k++; break;
                            case 'v': sb.Append('\v'); k++; break;
                            case 'f': sb.Append('\f'); k++; break;
                            case 'n': sb.Append('\n'); k++; break;
                            case 'e': sb.Append('\x1B'); k++; break;
                            //==========两个十六进制数的字符----start
                            case 'x':
                                // Needs hex digits at both k+2 and k+3. \x41 gives 'A', and k
                                // moves 3 onto the last digit. If either digit is missing or not
                                // hex, as in \x4Z, the escape is left as text.
                                b = false;
                                if (k < str.Length - 3)
                                {
                                    StringBuilder hch = new StringBuilder(3);
                                    for (int j = k + 2; j <= k + 3; j++)
                                    {
                                        if (InChars(str[j], H16Chars)) hch.Append(str[j]);
                                    }
                                    if (hch.Length == 2)
                                    {
                                        sb.Append(H16ToChar(hch.ToString()));
                                        k += 3;
                                        b = true;
                                    }
                                }
                                break;
                            //==========两个十六进制数的字符----end
                            //==========四个十六进制数的字符----start
                            case 'u':
                                b = false;
                                if (k < str.Length - 5)
                                {
                                    StringBuilder hch = new StringBuilder(6);
                                    for (int j = k + 2; j <= k + 5; j++)
                                    {
                                        if (InChars(str[j], H16Chars)) hch.Append(str[j]);
                                    }
                                    if (hch.Length == 4)
                                    {
                                        sb.Append(H16ToChar(hch.ToString()));
                                        k += 5;
                                        b = true;
                                    }
                                }
                                break;
                            //==========四个十六进制数的字符----end
                            default: b = false; break;
                        }
                        if (!b) sb.Append(c);
                    }
                    else sb.Append(c);
                }
            }
            else
            {
                // The first character at ics is taken without a test, so a token may start with
                // punctuation: "-5," reads "-5". A '.' stops the token, though, so "1.5" reads
                // "1".
                for (int k = ics + 1; k < str.Length; k++)
                {
                    char c = str[k];
                    if (char.IsWhiteSpace(c) ||
                            char.IsPunctuation(c) ||
                            char.IsSymbol(c))
                    {
                        // count stops before the terminator, so the caller's next read starts on
                        // it.
                        count = k - istart;
                        if (count > 0)
                            return str.Substring(istart, count).Trim();
                        return null;
                    }
                }
            }
            // Reached when the text ends before a closing quote or, for an unquoted token, before
            // any terminator. The parsers treat count -1 as a read error.
            count = -1;
            sb.Remove(0, sb.Length);
            return sb.ToString();
        }
        /// <summary>
        /// Parses the hex digits as one UTF-16 code unit. Any parse failure gives '\0' instead of
        /// throwing. ReadString passes at most four digits, so the value always fits a char.
        /// </summary>
        public static char H16ToChar(string hex)
        {
            try
            {
                return (char)Convert.ToInt32(hex, 16);
            }
            catch
            {
            }
            return '\0';
        }
        /// <summary>
        /// 找到指定的一个字符，就返回
        /// </summary>
        public static bool InChars(char c, char[] inchars)
        {
            return Array.IndexOf(inchars, c) != -1;
        }
        /// <summary>
        /// Int32 values come back as they are, Int64 values are narrowed with a cast, and anything
        /// else is parsed from its string form. A failed parse, such as "1.5", "abc" or null (which
        /// becomes ""), returns defI.
        /// </summary>
        public static int ToInt(object s, int defI)
        {
            try
            {
                if (s is Int32) return (Int32)s;
                if (s is Int64) return (int)((Int64)s);
                return Int32.Parse(String.Empty + s);
            }
            catch
            {
                return defI;
            }
        }
        /// <summary>
        /// Falls back to 0, which is how a JArray maps a non-numeric key to element 0.
        /// </summary>
        public static int ToInt(object s)
        {
            return ToInt(s, 0);
        }
        /// <summary>
        /// Array node: elements live in ArrayData in order, and the dictionary-style members treat
        /// positions as keys.
        /// </summary>
        public class JArray : JSON
        {
            public JArray()
            {
                this.IsArray = true;
            }
            
            #region 父类成员

            /// <summary>
            /// State 0 is between elements, 1 follows a quoted element, and 2 is inside an unquoted
            /// one; kb holds the element's text until a ',' or ']' stores it. A nested node is
            /// added as soon as it closes, and i jumps to its closing bracket with state still 0. A
            /// ',' with no pending text adds nothing, so [1,,2] gives "1","2", [1,] gives "1" and
            /// [] gives an empty list.
            /// </summary>
            public override void ParseCode(ref String Code, int iStart)
            {
                IStart = iStart;
                int state = 0;//状态0：什么都没有。1：读取字符串；2：读取非字符串
                StringBuilder kb = new StringBuilder();//key值
                // A new list on every call, so parsing again discards the earlier elements.
                ArrayData = new List<Object>();
                for (int i = iStart + 1; i < Code.Length; i++)
                {
                    char c = Code[i];
                    if (state == 0)
                    {
                        //==========================================是否是数组开始或数据结束。
                        if (c == ',')
                            kb.Clear();
                        else if (c == ']')
                        {
                            // IEnd > 0 tells the caller, and the check after the loop, that the
                            // array closed.
                            this.IEnd = i;
                            return;
                        }
                        //==========================================是否是数组开始或数据结束。
                        //==========================================JSON数组，支持
                        else if (c == '[')
                        {
                            // The child parses the same text from i and reports where it closed.
                            JArray jj = new JArray();
                            jj.ParseCode(ref Code, i);
                            // On failure the child's Error is copied, i is not moved, and scanning
                            // goes on from the next character inside the child's text.
                            if (jj.IEnd > 0)
                            {
                                ArrayData.Add(jj);
                                // Jumps to the child's ']' or '}'; the loop's i++ resumes right
                                // after it.
                                i = jj.IEnd;
                                kb.Clear();
                            }
                            else
                                this.Error = jj.Error;
                        }
                        else if (c == '{')
                        {
                            JObject jo = new JObject();
                            jo.ParseCode(ref Code, i);
                            if (jo.IEnd > 0)
                            {
                                ArrayData.Add(jo);
                                i = jo.IEnd;
                                kb.Clear();
                            }
                            else
                                this.Error = jo.Error;
                        }
                        //==========================================JSON数组，支持
                        //==========================================字符串的读取
                        else if (c == '\'' || c == '\"')
                        {
                            int count = 0;
                            // ReadString starts on the quote, so count covers the whole quoted
                            // text. A count of -1 means the string never closed.
                            string item = JSON.ReadString(ref Code, i, out count);
                            if (count > 0)
                            {
                                state = 1;
                                kb.Append(item);
                                // Lands on the closing quote, after which state 1 accepts only
                                // whitespace, ',' or ']'.
                                i = i + count - 1;
                            }
                            else
                            {
                                // Returns with IEnd still 0, so a parent sees this array as
                                // failed.
                                this.Error = "字符串读取错误：[" + i + "]" + Code.Substring(i);
                                return;
                            }
                        }
                        //==========================================字符串的读取
                        //==========================================非字符串的读取
                        //非空白字符
                        else if (!char.IsWhiteSpace(c))
                        {
                            state = 2;
                            // Unquoted elements keep every character up to ',' or ']', including
                            // inner spaces but not trailing ones, and are stored as strings. Numbers
                            // and true, false or null are never converted.
                            kb.Append(c);
                        }
                        //==========================================非字符串的读取

                    }
                    else if (state == 1)
                    {
                        // A quoted element is stored exactly as ReadString decoded it, without
                        // trimming, so spaces inside the quotes are kept.
                        if (c == ',')
                        {
                            ArrayData.Add(kb.ToString());
                            kb.Clear();
                            state = 0;
                        }
                        else if (c == ']')//读取结束
                        {
                            ArrayData.Add(kb.ToString());
                            kb.Clear();
                            state = 0;
                            this.IEnd = i;
                            return;
                        }
                        else if (!char.IsWhiteSpace(c)) //空白后异常
                        {
                            // Any other character after a closed string, such as the second string
                            // in ["a" "b"], stops the parse with IEnd at 0.
                            this.Error = "字符串结束后，有异常字符：[" + i + "]" + Code.Substring(i);
                            return;
                        }
                    }
                    else if (state == 2)
                    {
                        if (c == ',') //读取结束
                        {
                            // Only TrimEnd is needed, because state 0 already skipped leading
                            // whitespace: [ a b ,c] gives "a b" and "c".
                            ArrayData.Add(kb.ToString().TrimEnd());
                            kb.Clear();
                            state = 0;
                        }
                        else if (c == ']')//读取结束
                        {
                            ArrayData.Add(kb.ToString().TrimEnd());
                            kb.Clear();
                            state = 0;
                            this.IEnd = i;
                            return;
                        }
                        else
                            kb.Append(c);
                    }
                }
                // The loop only falls through to here when no ']' was found, so the message quotes
                // the text from the opening '['.
                if (this.IEnd == 0)
                {
                    this.Error = "未能结束格式[" + iStart + "]" + Code.Substring(iStart);
                }
            }
            public override Int32 Count
            {
                get
                {
                    return ArrayData.Count;
                }
            }
            /// <summary>
            /// Only replaces an existing element; an index equal to Count throws, so use Add to
            /// append.
            /// </summary>
            public override object this[int index]
            {
                get
                {
                    return ArrayData[index];
                }
                set
                {
                    if (ArrayData == null)
                        ArrayData = new List<object>();
                    ArrayData[index] = value;
                }
            }
            /// <summary>
            /// The key goes through ToInt, so "2" reads element 2 and any non-numeric key, such as
            /// "abc", reads element 0.
            /// </summary>
            public override Object this[String key]
            {
                get
                {
                    return ArrayData[JSON.ToInt(key)];
                }
                set
                {
                    if (ArrayData == null)
                        ArrayData = new List<object>();
                    ArrayData[JSON.ToInt(key)] = value;
                }
            }
            /// <summary>
            /// Parsing keeps every scalar as a string, so Parse("[1,true]").ToString() gives
            /// ["1","true"].
            /// </summary>
            public override String ToString()
            {
                StringBuilder vs = new StringBuilder(255);
                if (ArrayData == null)
                    ArrayData = new List<object>();
                for (int i = 0; i < ArrayData.Count; i++)
                {
                    if (i > 0) vs.Append(",");
                    vs.Append(JSON.GetJsonValue(ArrayData[i]));
                }
                return "[" + vs + "]";
            }
            /// <summary>
            /// Copies the elements themselves, not SO pairs, into the target starting at
            /// arrayIndex.
            /// </summary>
            public override void CopyTo(Array array, Int32 arrayIndex)
            {
                ArrayData.ToArray().CopyTo(array, arrayIndex);
            }


            public override ICollection Keys
            {
                get { return Data; }
            }

            /// <summary>
            /// The live element list, so changes made through it change the array.
            /// </summary>
            public override ICollection Values
            {
                get { return ArrayData; }
            }
            public override void Clear()
            {
                ArrayData.Clear();
            }
            public override object ObjectData
            {
                get { return this.ArrayData; }
            }
            /// <summary>
            /// Removes the first element equal to key by Equals, not the element at a position.
            /// Parsed numbers are strings, so Remove(1) leaves "1" in place.
            /// </summary>
            public override void Remove(object key)
            {
                if (ArrayData != null)
                    ArrayData.Remove(key);
            }
            /// <summary>
            /// Compares by Equals, so Contains("1") finds a parsed 1 but Contains(1) does not.
            /// </summary>
            public override bool Contains(object key)
            {
                if (ArrayData == null) return false;
                return ArrayData.Contains(key);
            }

            /// <summary>
            /// Appends key as the element and ignores value.
            /// </summary>
            public override void Add(object key, object value = null)
            {
                if (ArrayData == null) ArrayData = new List<object>();
                ArrayData.Add(key);
            }

            /// <summary>
            /// Builds a snapshot of (position, element) pairs with the position as a string key, so
            /// [x,y] gives ("0",x) and ("1",y). l.Count is read before each Add, so it equals that
            /// element's position. Later changes to the array are not seen by this enumerator.
            /// </summary>
            public override IDictionaryEnumerator GetEnumerator()
            {
                List<SO> l = new List<SO>();
                foreach (Object so in ArrayData)
                    l.Add(new SO(l.Count + String.Empty, so));
                return new SOEnumerator(l);
            }
            #endregion
        }
        /// <summary>
        /// Object node: pairs live in Data in insertion order, and every lookup is a linear scan
        /// that compares keys exactly or after ToLower, as IsBigSmall says.
        /// </summary>
        public class JObject : JSON
        {
            public JObject()
            {
                this.IsArray = false;
            }

            /// <summary>
            /// States: 0 before a key, 1 after a quoted key, 2 inside an unquoted key, 10 after ':'
            /// before the value, 11 after a quoted or nested value, 12 inside an unquoted value. kb
            /// collects the key and vb the value, and each pair is stored through the indexer at
            /// ',' or '}'. A repeated key therefore replaces the earlier value, so {"a":1,"A":2}
            /// keeps one pair, key "a" with value "2".
            /// </summary>
            public override void ParseCode(ref String Code, int iStart)
            {
                IStart = iStart;
                int state = 0;//状态0：什么都没有。1：读取字符串；2：读取非字符串
                // Set on every character seen in state 10, including the quote or bracket that
                // opens the value. A nested node clears it after storing itself, so that state 11
                // does not then overwrite the node with vb's empty text.
                bool nkv = false;
                StringBuilder kb = new StringBuilder();//key值
                StringBuilder vb = new StringBuilder();//值
                Data = new List<SO>();
                for (int i = iStart + 1; i < Code.Length; i++)
                {
                    char c = Code[i];
                    if (state == 0)
                    {
                        //==========================================是否是对象开始或数据结束。
                        if (c == ',')
                        { }//什么都不做；
                        else if (c == '}') //提前读取结束
                        {
                            // IEnd > 0 marks the object as closed; both {} and {"a":1,} end here.
                            this.IEnd = i;
                            return;
                        }
                        else if (c == ':')//提前读取结束,读到冒号后，说明不应该有key，不是数字，就是字母。
                        {
                            // A ':' before any key ends the scan with IEnd 0 and Error left unset,
                            // so a caller sees this failure only through IEnd.
                            state = 10;
                            return;
                        }
                        //==========================================是否是对象开始或数据结束。
                        //==========================================字符串的读取
                        else if (c == '\'' || c == '\"')
                        {
                            int count = 0;
                            string item = JSON.ReadString(ref Code, i, out count);
                            if (count > 0)
                            {
                                state = 1;
                                kb.Append(item);
                                // Lands on the key's closing quote, so state 1 starts right after
                                // it.
                                i = i + count - 1;
                            }
                            else
                            {
                                this.Error = "字符串读取错误：[" + i + "]" + Code.Substring(i);
                                return;
                            }
                        }
                        //==========================================字符串的读取
                        //==========================================非字符串的读取
                        //是数字或字母，绝对可以做key值
                        else if (!char.IsWhiteSpace(c))
                        {
                            // An unquoted key keeps everything up to ':', ',' or '}', spaces
                            // included. The indexer trims it, so { a : 1 } stores key "a" with
                            // value "1".
                            state = 2;
                            kb.Append(c);
                        }
                        //==========================================非字符串的读取

                    }
                    else if (state == 1)
                    {
                        //以下读取continue state[1]... ------------------------------------
                        if (c == ',')//读取结束
                        {
                            // A key with no ':' is stored with an empty value, so {"a","b"} gives
                            // a and b, both "".
                            this[kb.ToString()] = vb.ToString();
                            kb.Clear();
                            vb.Clear();
                            state = 0;
                        }
                        else if (c == '}')//读取结束
                        {
                            this[kb.ToString()] = vb.ToString();
                            kb.Clear();
                            vb.Clear();
                            state = 0;
                            this.IEnd = i;
                            return;
                        }
                        else if (c == ':')//KV对，有冒号
                            state = 10;
                        //非空白字符
                        else if (!char.IsWhiteSpace(c)) //空白后异常
                        {
                            // Any text after a quoted key other than whitespace, ':', ',' or '}'
                            // stops the parse with IEnd 0.
                            this.Error = "字符串结束后，有异常字符：[" + i + "]" + Code.Substring(i);
                            return;
                        }
                        //以上读取continue state[1]... ------------------------------------
                    }
                    else if (state == 2)
                    {
                        //以下读取continue state[2]... ------------------------------------
                        //非字符串的key值

                        if (c == ',')//读取结束
                        {
                            this[kb.ToString()] = vb.ToString();
                            kb.Clear();
                            vb.Clear();
                            state = 0;
                        }
                        else if (c == '}')//读取结束
                        {
                            this[kb.ToString()] = vb.ToString();
                            kb.Clear();
                            vb.Clear();
                            state = 0;
                            this.IEnd = i;
                            return;
                        }
                        else if (c == ':')//遇到：
                            state = 10;
                        else
                            kb.Append(c);
                        //以上读取continue state[2]... ------------------------------------
                    }
                    else if (state == 10)
                    {
                        nkv = true;
                        //以下读取value state[10]... ------------------------------------
                        if (c == ',')//读取结束
                        {
                            // A ':' with no value stores the empty string, so {"a":} gives a = "".
                            this[kb.ToString()] = vb.ToString();
                            kb.Clear();
                            vb.Clear();
                            state = 0;
                        }
                        else if (c == '}')//读取结束
                        {
                            this[kb.ToString()] = vb.ToString();
                            kb.Clear();
                            vb.Clear();
                            state = 0;
                            this.IEnd = i;
                            return;
                        }
                        //字符串
                        else if (c == '\'' || c == '\"')
                        {
                            int count = 0;
                            //是字符串值
                            string item = JSON.ReadString(ref Code, i, out count);
                            if (count > 0)
                            {
                                state = 11;
                                vb.Append(item);
                                // Lands on the value's closing quote, after which state 11 waits
                                // for ',' or '}'.
                                i = i + count - 1;
                            }
                            else
                            {
                                this.Error = "字符串读取错误：[" + i + "]" + Code.Substring(i);
                                return;
                            }
                        }
                        //JSON数组
                        else if (c == '[')
                        {
                            JArray ja = new JArray();
                            ja.ParseCode(ref Code, i);
                            if (ja.IEnd > 0)
                            {
                                state = 11;
                                // The nested node is stored under the current key at once, before
                                // the ',' or '}' that ends the pair.
                                this[kb.ToString()] = ja;
                                i = ja.IEnd;
                                vb.Clear();
                                nkv = false;
                            }
                            else
                                this.Error = ja.Error;
                        }
                        //JSON对象
                        else if (c == '{')
                        {
                            JObject jo = new JObject();
                            jo.ParseCode(ref Code, i);
                            if (jo.IEnd > 0)
                            {
                                state = 11;
                                this[kb.ToString()] = jo;
                                i = jo.IEnd;
                                vb.Clear();
                                nkv = false;
                            }
                            else
                                this.Error = jo.Error;
                        }
                        //非空白字符
                        else if (!char.IsWhiteSpace(c))
                        {
                            // An unquoted value keeps every character up to ',' or '}', including
                            // quotes, ':' and brackets, and only trailing whitespace is trimmed.
                            // Numbers, true, false and null stay strings.
                            state = 12;
                            vb.Append(c);
                        }
                        //以上读取value state[10]... ------------------------------------
                    }
                    else if (state == 11)
                    {
                        if (c == ',')
                        {
                            // Only a quoted value is written here; a nested node was already
                            // stored, and nkv is false for it.
                            if (nkv)
                                this[kb.ToString()] = vb.ToString();
                            kb.Clear();
                            vb.Clear();
                            state = 0;
                        }
                        else if (c == '}')
                        {
                            if (nkv)
                                this[kb.ToString()] = vb.ToString();
                            kb.Clear();
                            vb.Clear();
                            state = 0;
                            this.IEnd = i;
                            return;
                        }
                        else if (!char.IsWhiteSpace(c)) //空白后异常
                        {
                            // For example, {"a":"x" "y"} stops here on the second quote.
                            this.Error = "字符串结束后，有异常字符：[" + i + "]" + Code.Substring(i);
                            return;
                        }
                        //以上读取value state[11]... ------------------------------------
                    }
                    else if (state == 12)//读取value state[12]... ------------------------------------
                    {
                        //非字符串的值
                        if (c == ',')
                        {
                            this[kb.ToString()] = vb.ToString().TrimEnd();
                            kb.Clear();
                            vb.Clear();
                            state = 0;
                        }
                        else if (c == '}')
                        {
                            this[kb.ToString()] = vb.ToString().TrimEnd();
                            kb.Clear();
                            vb.Clear();
                            state = 0;
                            this.IEnd = i;
                            return;
                        }
                        else
                            vb.Append(c);
                    }
                }
                // Reached only when the text ends before the closing '}'.
                if (this.IEnd == 0)
                {
                    this.Error = "未能结束格式[" + iStart + "]" + Code.Substring(iStart);
                }
            }

            public override Int32 Count
            {
                get
                {
                    return Data.Count;
                }
            }
            /// <summary>
            /// Positional access gets the boxed SO pair, not its value. The setter needs a boxed SO
            /// and replaces the pair without checking its key against the other keys.
            /// </summary>
            public override object this[int index]
            {
                get
                {
                    return Data[index];
                }
                set
                {
                    Data[index] = (SO)value;
                }
            }
            /// <summary>
            /// The key is trimmed before lookup. A null, empty or whitespace key, or a missing key,
            /// gives null, the same as a key stored with a null value, so use Contains to tell them
            /// apart.
            /// </summary>
            public override Object this[String key]
            {
                get
                {
                    if (Data == null || Data.Count < 1 || key == null) return null;
                    key = key.Trim();
                    if (key.Length < 1) return null;
                    if (this.IsBigSmall)
                        for (int i = 0; i < Data.Count; i++)
                        {//遍历去找，因为一般不多，还是我自己野蛮点。
                            if (Data[i].Key == key)
                            {
                                return Data[i].Value;
                            }
                        }
                    else
                    {//不分区大小写
                        // Both sides are lower-cased with the current culture before they are
                        // compared.
                        String klk = key.ToLower();
                        for (int i = 0; i < Data.Count; i++)
                        {//遍历去找，因为一般不多，还是我自己野蛮点。
                            if (Data[i].Key.ToLower() == klk)
                            {
                                return Data[i].Value;
                            }
                        }
                    }
                    return null;
                }
                // Replaces the value of the first matching entry in place, keeping its position
                // and the spelling of its key; otherwise the trimmed key is appended. A null,
                // empty or whitespace key is ignored.
                set
                {
                    if (key == null) return;
                    key = key.Trim();
                    if (key.Length < 1) return;
                    if (Data == null)
                        Data = new List<SO>();

                    if (this.IsBigSmall)
                        for (int i = 0; i < Data.Count; i++)
                        {//遍历去找，因为一般不多，还是我自己野蛮点。
                            if (Data[i].Key == key)
                            {
                                // SO is a struct, so the list hands out a copy; the changed copy
                                // has to be stored back for the list to see the new value.
                                SO o = Data[i];
                                o.Value = value;
                                Data[i] = o;
                                return;
                            }
                        }
                    else
                    {//不分区大小写
                        String klk = key.ToLower();
                        for (int i = 0; i < Data.Count; i++)
                        {//遍历去找，因为一般不多，还是我自己野蛮点。
                            if (Data[i].Key.ToLower() == klk)
                            {
                                SO o = Data[i];
                                o.Value = value;
                                Data[i] = o;
                                return;
                            }
                        }
                    }
                    Data.Add(new SO(key, value));
                }
            }

            /// <summary>
            /// Pairs are written in Data order, separated by commas, and nested values are written
            /// recursively through GetJsonValue.
            /// </summary>
            public override String ToString()
            {
                StringBuilder vs = new StringBuilder(255);
                if (Data == null)
                    Data = new List<SO>();
                for (int i = 0; i < Data.Count; i++)
                {
                    if (i > 0) vs.Append(",");
                    // Keys are escaped with ToJs and always written in double quotes, whatever
                    // quote they were read with.
                    vs.Append("\"" + JSON.ToJs(Data[i].Key) + "\":" + JSON.GetJsonValue(Data[i].Value));
                }
                return "{" + vs + "}";
            }
            /// <summary>
            /// Copies SO pairs, not DictionaryEntry values, into the target starting at arrayIndex.
            /// </summary>
            public override void CopyTo(Array array, Int32 arrayIndex)
            {
                Data.ToArray().CopyTo(array, arrayIndex);
            }

            /// <summary>
            /// Enumerates Data live through its List enumerator, so changing Data during the loop
            /// makes the next MoveNext throw.
            /// </summary>
            public override IDictionaryEnumerator GetEnumerator()
            {
                return new SOEnumerator(Data);
            }

            /// <summary>
            /// Snapshot array of the keys in Data order; later changes to the object are not
            /// reflected in it.
            /// </summary>
            public override ICollection Keys
            {
                get
                {
                    String[] keys = new String[Data.Count];
                    for (int i = 0; i < Data.Count; i++)
                    {
                        keys[i] = this.Data[i].Key;
                    }
                    return keys;
                }
            }

            /// <summary>
            /// Snapshot array of the values, in the same order as Keys.
            /// </summary>
            public override ICollection Values
            {
                get
                {
                    Object[] values = new Object[Data.Count];
                    for (int i = 0; i < Data.Count; i++)
                    {
                        values[i] = this.Data[i].Value;
                    }
                    return values;
                }
            }

            public override void Clear()
            {
                Data.Clear();
            }

            public override object ObjectData
            {
                get { return this.Data; }
            }

            /// <summary>
            /// The key is turned into a string and trimmed, as in the indexer, and only the first
            /// matching pair is removed. A missing or blank key does nothing.
            /// </summary>
            public override void Remove(object okey)
            {
                if (this.Data.Count < 1) return;
                String key = (okey + String.Empty).Trim();
                if (key.Length < 1) return;
                if (this.IsBigSmall)
                {
                    for (int i = 0; i < Data.Count; i++)
                    {
                        if (Data[i].Key == key)
                        {
                            Data.RemoveAt(i);
                            return;
                        }
                    }
                }
                else
                {//不分区大小写
                    String klk = key.ToLower();
                    for (int i = 0; i < Data.Count; i++)
                    {
                        if (Data[i].Key.ToLower() == klk)
                        {
                            Data.RemoveAt(i);
                            return;
                        }
                    }
                }
            }
            /// <summary>
            /// Matches keys the same way as the indexer, so with the default comparison
            /// Contains("NAME") finds a key stored as "name". It is true even when the stored value
            /// is null.
            /// </summary>
            public override bool Contains(object okey)
            {
                if (this.Data.Count < 1) return false;
                String key = (okey + String.Empty).Trim();
                if (key.Length < 1) return false;
                if (this.IsBigSmall)
                {
                    for (int i = 0; i < Data.Count; i++)
                    {
                        if (Data[i].Key == key)
                        {
                            return true;
                        }
                    }
                }
                else
                {//不分区大小写
                    String klk = key.ToLower();
                    for (int i = 0; i < Data.Count; i++)
                    {
                        if (Data[i].Key.ToLower() == klk)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Goes through the indexer, so Add on an existing key replaces its value instead of
            /// adding a second pair, and a blank key is ignored.
            /// </summary>
            public override void Add(object key, object value)
            {
                this[key.ToString()] = value;
            }
        }
        /// <summary>
        /// Walks a List&lt;SO&gt; and exposes the current pair as Key, Value, Entry and SO. A pair
        /// whose key is null or empty comes back as an empty pair, with key and value both null.
        /// For a null list, MoveNext is always false.
        /// </summary>
        public class SOEnumerator : IDictionaryEnumerator
        {
            public IEnumerator ie;
            public SO so;
            public SOEnumerator(List<SO> aso)
            {
                if (aso != null)
                {
                    ie = aso.GetEnumerator();
                }
            }

            public DictionaryEntry Entry
            {
                get
                {
                    var ck = (SO)ie.Current;
                    if (ck.IsKey)
                        return new DictionaryEntry(ck.Key, ck.Value);
                    return new DictionaryEntry(null, null);
                }
            }

            public SO SO
            {
                get
                {
                    var ck = (SO)ie.Current;
                    // A pair with a blank key is swapped for an empty pair, so Key and Value then
                    // both read null.
                    return ck.IsKey ? ck : new SO(null, null);
                }
            }


            public object Key
            {
                get { return this.SO.Key; }
            }

            public object Value
            {
                get { return this.SO.Value; }
            }

            #region IEnumerator 成员

            public bool MoveNext()
            {
                return ie != null && ie.MoveNext();
            }

            /// <summary>
            /// Current is a boxed SO, not a DictionaryEntry, so code that needs a DictionaryEntry
            /// should read Entry.
            /// </summary>
            public object Current
            {
                get { return this.SO; }
            }

            public void Reset()
            {
                if (ie != null)
                    ie.Reset();
            }

            #endregion
        }
        /// <summary>
        /// A key and value pair held by value. A copy taken from a list is separate from it, so
        /// Data[i].Change(...) changes only a temporary copy and is lost unless the copy is stored
        /// back.
        /// </summary>
        [Serializable]
        public struct SO
        {
            public String Key;
            public Object Value;
            public SO(String key, Object value)
            {
                Key = key;
                Value = value;
            }
            /// <summary>
            /// Takes a two-element array of key and value. Null or any other length leaves both
            /// fields null, and a key that is not a string becomes null.
            /// </summary>
            public SO(object[] kv)
            {
                Key = null;
                Value = null;
                if (kv == null || kv.Length != 2)
                    return;
                Key = kv[0] as String;
                Value = kv[1];
            }
            /// <summary>
            /// Lets an object[] of {key, value} be used where an SO is expected, and the reverse
            /// conversion builds the same two-element array.
            /// </summary>
            public static implicit operator SO(Object[] arr)
            {
                return new SO(arr);
            }
            public static implicit operator Object[](SO so)
            {
                return new object[] { so.Key, so.Value };
            }
            /// <summary>
            /// Both of these overloads store the arguments as given and return true without looking
            /// at the key.
            /// </summary>
            public bool Change(ref String key, ref Object value)
            {
                Key = key; Value = value;
                return true;
            }
            public bool Change(String key, Object value)
            {
                Key = key; Value = value;
                return true;
            }
            /// <summary>
            /// Both fields are cleared first, so a rejected array leaves the pair empty. Returns
            /// true for any string key, even an empty one.
            /// </summary>
            public bool Change(Object[] kv)
            {
                Key = null;
                Value = null;
                if (kv == null || kv.Length != 2)
                    return false;
                Key = kv[0] as String;
                Value = kv[1];
                return this.Key != null;
            }

            /// <summary>
            /// NotKey and IsKey are exact opposites: a null or empty key counts as no key, while a
            /// key made only of spaces still counts as a key.
            /// </summary>
            public bool NotKey
            {
                get { return this.Key == null || this.Key == String.Empty; }
            }
            public bool IsKey
            {
                get { return this.Key != null && this.Key != String.Empty; }
            }
            /// <summary>
            /// True for any non-null value, including an empty string.
            /// </summary>
            public bool IsValue
            {
                get
                {
                    return this.Value != null;
                }
            }
        }
    }
}

/*
 * Loads a CSV text asset from Resources into a list of rows of strings and answers lookups by row
 * and column or by key. GetInstance hands out a shared instance. LoadFile parses the text through
 * mySplit, which calls advquoted or advplain to cut one field at a time and relies on m_lastCols
 * to know when a row ends. Rows shorter than the first row are padded with empty strings.
 * GetStringByKey finds the row whose first column equals the key and returns that row's mColIndex
 * column.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CSV
{
    public class CSVManger
    {
        public static string LanguageKey = "LanguageKey";
        static char fieldsep = ',';

        /// <summary>
        /// m_lastCols is set by the field readers when the field just read ends its row; m_cols
        /// ends up as the number of fields in the first row.
        /// </summary>
        bool m_lastCols = false;

        int m_cols = 0;

        static CSVManger csv;

        List<List<string>> dataArr = new List<List<string>>();

        string mFileName = string.Empty;
        /// <summary>
        /// Column returned by GetStringByKey; the default 1 is the column right after the key.
        /// </summary>
        public int mColIndex = 1;
        public CSVManger()
        {

        }

        public static CSVManger GetInstance()
        {
            if (csv == null)
            {
                csv = new CSVManger();
            }
            return csv;
        }

        /// <summary>
        /// A repeated name returns true without parsing again. A missing asset clears the stored
        /// name so that a later call retries, and it leaves the previously parsed rows in place.
        /// </summary>
        public bool LoadFile(string fileName)
        {
            if (mFileName == fileName)
            {
                return true;
            }
            mFileName = fileName;

            TextAsset SwitchFileContent = Resources.Load(fileName, typeof(TextAsset)) as TextAsset;
            if (SwitchFileContent == null)
            {
                mFileName = string.Empty;
                return false;
            }
            dataArr.Clear();
            mySplit(SwitchFileContent.text);
            return true;
        }

        //根据key获取value
        public string GetStringByKey(string key)
        {
            // A key that is not found gives row -1, which GetString turns into an empty string.
            int rows = getRowsByColsAndValue(0, key);
            return GetString(rows, mColIndex);
        }

        //根据行列获取value
        public string GetString(int row, int col)
        {
            // A row out of range, or a column past the end of that row, yields an empty string.
            if (row < 0 || row >= dataArr.Count || col >= dataArr[row].Count)
            {
                return string.Empty;
            }

            return dataArr[row][col];
        }

        //通过制定的key值和value 获取所在的行
        public int getRowsByColsAndValue(int cols, string value)
        {
            for (int i = 0; i < dataArr.Count; i++)
            {
                string val = GetString(i, cols);
                if (value == val)
                {
                    return i;
                }
            }
            return -1;
        }

        //获取总的列数
        public int getColNum()
        {
            if (dataArr.Count > 0)
            {
                return dataArr[0].Count;
            }
            return 0;
        }

        //获取总的行数
        public int getRowNum()
        {
            return dataArr.Count;
        }

        private void mySplit(string str)
        {
            string fld = string.Empty;
            List<string> rowList = new List<string>();
            int i = 0, start = 0;
            m_lastCols = false;
            m_cols = 0;

            if (str.Length == 0)
                return;

            int rows_i = 0;

            do
            {
                // rows_i counts fields only until the first row ends; for a first line "key,en,zh"
                // it reaches 3, and m_cols becomes 3.
                if (m_lastCols == false && m_cols == 0)
                {
                    rows_i++;
                }

                // A field that starts with a double quote is read by advquoted, starting from the
                // character after that quote.
                if (i < str.Length && str[start] == '"')    /* quoted field */
                    i = advquoted(str, out fld, ++start);
                else                    /* unquoted field */
                    i = advplain(str, out fld, start);

                rowList.Add(fld);

                if (m_lastCols == true)
                {
                    if (dataArr.Count > 0)
                    {
                        // Pads to the first row's width; for example, with 3 header fields the row
                        // "a,b" gets one empty string added. Longer rows are kept as they are.
                        for (int j = rowList.Count; j < dataArr[0].Count; j++)
                        {
                            rowList.Add(string.Empty);
                        }
                    }

                    dataArr.Add(rowList);
                    rowList = new List<string>();
                    m_lastCols = false;
                    if (m_cols == 0)
                    {
                        m_cols = rows_i;
                    }
                }
                // The next field starts one character after the separator or line-end index
                // returned by the reader.
                start = i + 1;
            } while (start < str.Length);
        }

        /// <summary>
        /// Finds the nearest comma, '\n' and "\r\n" from i; the field ends at whichever comes
        /// first, and a line break or the end of the text sets m_lastCols. For "a\r\nb" from 0, j
        /// ends at 1, the field is "a", and the return is 2 (the '\n'), so the next field starts at
        /// 'b'.
        /// </summary>
        private int advplain(string s, out string fld, int i)
        {

            int j = s.IndexOf(fieldsep, i); /* look for separator */

            int k = s.IndexOf('\n', i);

            int h = s.IndexOf("\r\n", i);

            if (j == -1)
            {
                /* last field */
                m_lastCols = true;
                j = s.Length;
            }

            if (k == -1)
            {
                // With no newline left, k and h are placed past the end so that they never win the
                // comparisons below.
                h = k = s.Length + 1;
            }

            if (k < j)
            {
                /* new line */
                m_lastCols = true;
                j = k;
            }

            if (h == k - 1 && h < j)
            {
                //new line with formate \r\n
                m_lastCols = true;
                j = h;
            }

            if (j > s.Length)
            {
                j = s.Length;
                m_lastCols = true;
            }

            fld = s.Substring(i, j - i);
            if (i == s.Length - 1)
                m_lastCols = true;

            if (h == k - 1 && m_lastCols)
                return j + 1;
            else
                return j;
        }

        /// <summary>
        /// Copies characters after the opening quote, turning each doubled quote into a single one,
        /// until a lone closing quote. If a line break or the end of the text follows that quote,
        /// the row ends. Otherwise the text up to the next comma is appended to the field. The
        /// return value is the index of that line break or comma.
        /// </summary>
        private int advquoted(string s, out string fld, int i)
        {
            fld = string.Empty;
            int j = i;
            for (i = j; i < s.Length; i++)
            {
                if (s[i] == '"' && (i + 1 >= s.Length || s[++i] != '"'))
                {
                    if (s[i] == '\n' || (s[i] == '\r' && s[i + 1] == '\n') || i >= s.Length - 1)
                    {
                        if (s[i] == '\r' && s[i + 1] == '\n') i++;
                        m_lastCols = true;
                    }
                    else
                    {
                        int k = s.IndexOf(fieldsep, i);
                        if (k > s.Length)
                            k = s.Length;

                        k -= i;

                        while (k-- > 0)
                        {
                            fld += s[i++];
                        }
                    }
                    break;
                }

                fld += s[i];
            }
            return i;
        }

    }
}

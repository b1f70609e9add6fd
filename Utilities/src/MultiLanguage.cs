/*
 * Stores interface text translations in a DataSet with two tables: a list of languages with their
 * codes, and a map from a text key and language code to the text. The DataSet is saved to and
 * loaded from a file as Base64 text encrypted with RijndaelCrypto, the same scheme EZLogonSettings
 * uses for its registry value. UpdateLanguage inserts a translation or overwrites an existing one.
 * The indexers look up one translation; the single-key form uses CurrentLanguage. GetLanguages
 * builds list items and falls back to English with code "0" when there is no language table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using System.IO;
using EZCrypto;

namespace Utilities
{
    public class MultiLanguage
    {
        public const string Language_Table = "Language_Table";
        public const string Field_Language = "Language";
        public const string Field_Language_Code = "Language_Code";

        public const string MultiLanguage_Table = "MultiLanguage_Table";
        public const string Field_Text_Key = "Text_Key";
        public const string Field_Language_Text = "Language_Text";

        /// <summary>
        /// Language code used by the single-key indexer. "0" matches the code of the English
        /// fallback in GetLanguages and the LanguageCode default in EZLogonSettings.
        /// </summary>
        public string CurrentLanguage = "0";
        public bool UpdateLanguageDataFile = false;
        public DataSet LanguageDataSet = new DataSet("MultiLanguage");

        public MultiLanguage()
        {
        }

        // Save Languages Data Set to XML File
        public void SaveXml(string path)
        {
            string xml = LanguageDataSet.GetXml();
            RijndaelCrypto ezCrypto = new RijndaelCrypto();

            byte[] encrypt = ezCrypto.Encrypt(EZCryptoAPI.StringToByte(xml),
                                              EZCryptoAPI.StringToByte("YOUR_ENCRYPTION_KEY"));
            xml = EZCryptoAPI.Base64Encode(encrypt);

            // StreamWriter replaces any existing file at path. Unlike LoadXml, this method does
            // not catch exceptions.
            using (StreamWriter outfile = new StreamWriter(path))
            { outfile.Write(xml); }
        }

        // Load Languages Data Set from XML File
        public bool LoadXml(string path)
        {
            bool bResult = true;

            try
            {
                // Any failure, such as a missing file, bad Base64 or failed decryption, returns
                // false.
                string xml = System.IO.File.ReadAllText(path);
                byte[] decodedText = EZCryptoAPI.Base64Decode(xml);

                RijndaelCrypto ezCrypto = new RijndaelCrypto();
                decodedText = ezCrypto.Decrypt(decodedText, EZCryptoAPI.StringToByte("YOUR_ENCRYPTION_KEY"));
                xml = EZCryptoAPI.ByteToString(decodedText);

                TextReader tr = new StringReader(xml);
                // No Clear happens first, so rows already in LanguageDataSet stay alongside the
                // loaded ones.
                LanguageDataSet.ReadXml(tr);
            }
            catch (Exception)
            {
                bResult = false;
            }
            return bResult;
        }

        // Escape a value to be used inside a quoted filter expression
        private static string EscapeFilterValue(string value)
        {
            // Doubling single quotes keeps a key such as O'Neil, written as O''Neil, from ending
            // the quoted literal in the filter early.
            return (value == null ? null : value.Replace("'", "''"));
        }

        public void UpdateLanguage(string key, string lancode, string lantext)
        {
            //if any argument is empty then do nothing
            if ((key == null) || (key == string.Empty) ||
                (lancode == null) || (lancode == string.Empty) ||
                (lantext == null) || (lantext == string.Empty))
            { return; }

            //if language data set is not exist then create it
            DataTable dt = null;
            // Tables[name] returns null for an unknown name, so this also creates the table when
            // the DataSet holds only Language_Table.
            if ((LanguageDataSet.Tables.Count == 0) ||
                (LanguageDataSet.Tables[MultiLanguage_Table] == null)) 
            {
                dt = new DataTable(MultiLanguage_Table);
                dt.Columns.Add(Field_Text_Key, typeof(string));
                dt.Columns.Add(Field_Language_Code, typeof(string));
                dt.Columns.Add(Field_Language_Text, typeof(string));
                LanguageDataSet.Tables.Add(dt);
            }

            //if key text not exit then create a new record
            dt = LanguageDataSet.Tables[MultiLanguage_Table];
            // For key "Title" and lancode "1", the filter is Text_Key='Title' AND
            // Language_Code='1'. An existing match only has its text replaced, so this method
            // keeps at most one row per key/code pair.
            string strFilter = Field_Text_Key + "='" + EscapeFilterValue(key) + "' AND " + Field_Language_Code + "='" + EscapeFilterValue(lancode) + "'";
            DataRow[] rr = dt.Select(strFilter);
            if ((rr==null)||(rr.Length==0))
            {
                // The row is added to the table first and its three string fields are filled in
                // afterwards.
                DataRow r = dt.NewRow(); dt.Rows.Add(r);
                r[Field_Text_Key] = key;
                r[Field_Language_Code] = lancode;
                r[Field_Language_Text] = lantext;
            }
            else
            { rr[0][Field_Language_Text] = lantext; }
        }

        public string this[string key, string language]   // Indexer
        {
            get
            {
                // Returns an empty string when there is no table, the table has no rows, or
                // nothing matches.
                string result="";

                // if there is no language table then return empty string
               if ((LanguageDataSet.Tables.Count == 0) ||
                   (LanguageDataSet.Tables[MultiLanguage_Table] == null)||
                   (LanguageDataSet.Tables[MultiLanguage_Table].Rows.Count == 0))
               { return result; }

               // Builds the same escaped key/code filter as UpdateLanguage and takes the first
               // matching row.
               string strFilter = Field_Text_Key + "='" + EscapeFilterValue(key) + "' AND " + Field_Language_Code + "='" + EscapeFilterValue(language) + "'";
               DataRow[] rr = LanguageDataSet.Tables[MultiLanguage_Table].Select(strFilter);

               if ((rr == null) || (rr.Length == 0))
               { return result; }

               result = (string)rr[0][Field_Language_Text];
               return result;
            }
        }

        public string this[string key]   // Indexer
        {
            get
            {
                // Passes CurrentLanguage as the code, so changing that field switches every
                // single-key lookup.
                return this[key,CurrentLanguage];
            }
        }

        // Get Language List for GUI
        public ArrayList GetLanguages()
        {
            ArrayList lans = new ArrayList();
            LanguageListItem item = null;

            // if there is no language table then just insert English Language Item
            if ((LanguageDataSet.Tables.Count == 0) ||
                (LanguageDataSet.Tables[Language_Table] == null) ||
                (LanguageDataSet.Tables[Language_Table].Rows.Count == 0))
            {
                // The fallback list holds one English entry with code "0".
                item = new LanguageListItem();
                item.Language = "English";
                item.Language_Code = "0";
                lans.Add(item);
                return lans;
            }

            // there is language table then build the LanguageList  
            DataRow r = null;
            for (int i = 0; i < LanguageDataSet.Tables[Language_Table].Rows.Count; i++)
            {
                r = LanguageDataSet.Tables[Language_Table].Rows[i];
                item = new LanguageListItem();
                // Each row becomes one item with its Language and Language_Code. The casts expect
                // both cells to hold strings.
                item.Language = (string)r[Field_Language];
                item.Language_Code = (string)r[Field_Language_Code];
                lans.Add(item);
            }
            return lans;
        }



    }

    // Item for Multi-Language Data List
    public class LanguageListItem
    {
        public string Language = "";
        public string Language_Code = "";

        /// <summary>
        /// Returns the display name, so a list that shows these items shows Language while
        /// Language_Code stays on the item.
        /// </summary>
        public override string ToString()
        {  return this.Language; }
    }
}

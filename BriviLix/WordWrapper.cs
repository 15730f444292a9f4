/*
 * Spell-checks single words through Word automation and keeps per-session lists of ignored, added
 * and replace-all words. GetWordWrapper picks an implementation from the Office install roots in
 * the registry. It returns the subclass in this file for one, a class loaded by reflection from a
 * side assembly for the other, and null when neither is found. The base class checks nothing and
 * returns each word unchanged. In the subclass, CheckWord consults the session lists first, then
 * asks Word, and for a rejected word shows SpellCheckerForm and acts on its result.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.Win32;
using Word = Microsoft.Office.Interop.Word;

namespace BriviLix
{
    [ClassInterface(ClassInterfaceType.None)]
    public class WordWrapper
    {
        /// <summary>
        /// Set only by a subclass that started its spell checker; it stays false in the base class.
        /// </summary>
        protected bool m_bValid = false;
        /// <summary>
        /// Words are stored lowercased, so lookups ignore case.
        /// </summary>
        protected StringCollection m_Spelling_IgnoreWords = new StringCollection();
        protected StringCollection m_Spelling_AddedWords = new StringCollection();
        /// <summary>
        /// Maps a lowercased word to the correction used for every later occurrence.
        /// </summary>
        protected NameValueCollection m_Spelling_ReplaceAllList = new NameValueCollection();

        /// <summary>
        /// Protected, so instances come only from GetWordWrapper or a subclass.
        /// </summary>
        protected WordWrapper()
        {
        }

        /// <summary>
        /// Probes the registry in order. The first branch returns at once, while the second only
        /// records which assembly to load. Registry errors are swallowed, so a missing key just
        /// moves on to the next probe. Example for the second branch: the DLL path is the folder of
        /// this assembly plus '\Office11\BriviLix.WordWrapper2003.dll'.
        /// </summary>
        public static WordWrapper GetWordWrapper()
        {
            string strNSPace = "BriviLix";
            string strDLLPath = "";
            string strClassName = "";
            RegistryKey regKey;
            string path;

            try
            {
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Office\\12.0\\Common\\InstallRoot", false);
                if (null != regKey)
                {
                    path = regKey.GetValue("Path", "").ToString();
                    regKey.Close();
                    // An install root counts only if its Path value is non-empty and names an
                    // existing folder.
                    if (0 < path.Length && System.IO.Directory.Exists(path))
                    {
                        // no version path for 2007
                        return new WordWrapper2007();
                    }
                }
            }
            catch (System.Exception)
            {
            }

            try
            {
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Office\\11.0\\Common\\InstallRoot", false);
                if (null != regKey)
                {
                    path = regKey.GetValue("Path", "").ToString();
                    regKey.Close();
                    if (0 < path.Length && System.IO.Directory.Exists(path))
                    {
                        strDLLPath = "\\Office11";
                        strClassName = "WordWrapper2003";
                    }
                }
            }
            catch (System.Exception)
            {
            }

            // The side assembly is loaded only on this path. If loading it or creating the type
            // fails, null is returned.
            if (0 != strClassName.Length)
            {
                try
                {
                    string typeName = strNSPace + "." + strClassName;
                    string dllPath = string.Format(@"{0}{1}\{2}.dll", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), strDLLPath, typeName);
                    System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(dllPath);
                    System.Type wordWrapper = asm.GetType(typeName);
                    // The created type must derive from WordWrapper, or the cast throws and null
                    // is returned.
                    return (WordWrapper)asm.CreateInstance(wordWrapper.FullName);
                }
                catch (System.Exception)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Empties the session lists. The subclass calls this after releasing Word.
        /// </summary>
        public virtual void Dispose()
        {
            m_Spelling_IgnoreWords.Clear();
            m_Spelling_AddedWords.Clear();
            m_Spelling_ReplaceAllList.Clear();
            GC.Collect();
        }

        public bool valid { get { return m_bValid; } }
        public StringCollection IgnoreList { get { return m_Spelling_IgnoreWords; } }

        /// <summary>
        /// Base behaviour: every word passes, so callers get the input back unchanged.
        /// </summary>
        public virtual string CheckWord(string word, OutputWindowPane Output, IntPtr hWnd, string OutputTag)
        {
            return word;
        }

        public override string ToString()
        {
            return "Unable to find a compatible version of Microsoft Office";
        }
    }


    /// <summary>
    /// Drives a Word application instance created in the constructor, with one custom dictionary
    /// used by every check.
    /// </summary>
    public class WordWrapper2007 : WordWrapper
    {
        private Word.Application m_objWord;
        private Word.Dictionary m_Dictionary;

        /// <summary>
        /// Any failure while starting Word or adding the dictionary is swallowed and leaves valid
        /// false.
        /// </summary>
        public WordWrapper2007()
        {
            try
            {
                m_objWord = new Word.ApplicationClass();
                object objOpt = System.Reflection.Missing.Value;
                m_objWord.Documents.Add(ref objOpt, ref objOpt, ref objOpt, ref objOpt);
                Word.Dictionaries dicts = m_objWord.CustomDictionaries;
                // Adds a custom dictionary file to Word's list. Its path is later used to append
                // the words chosen with Add.
                m_Dictionary = dicts.Add("DalvizoUtils.dic");
                m_Dictionary.LanguageSpecific = false;
                m_bValid = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Quits the Word instance and drops the references before the base clears the session
        /// lists.
        /// </summary>
        public override void Dispose()
        {
            // Force word to close and release
            m_Dictionary = null;

            object save_changes = null;
            // Close and Release OLE for sure
            m_objWord.Quit(ref save_changes, ref save_changes, ref save_changes);
            m_objWord = null;
            base.Dispose();
        }

        public override string ToString()
        {
            return "Office 2007 spell checker";
        }

        /// <summary>
        /// Returns the word to keep, its replacement, or null when the user chose Stop. The order
        /// is: the ignore and added lists, then the replace-all map, then Word, and the dialog
        /// appears only for a word that Word rejects. Example: after Replace All turns 'teh' into
        /// 'the', a later 'Teh' also becomes 'the' without asking, because the key is lowercased.
        /// </summary>
        public override string CheckWord(string word, OutputWindowPane Output, IntPtr hWnd, string OutputTag)
        {
            object objOpt = System.Reflection.Missing.Value;
            if (m_Spelling_IgnoreWords.Contains(word.ToLower()) || m_Spelling_AddedWords.Contains(word.ToLower()))
            {
                return word;
            }

            // Get returns null for a word that has no replace-all entry.
            string Correction = m_Spelling_ReplaceAllList.Get(word.ToLower());
            if (null == Correction)
            {
                try
                {
                    object customDictionary = m_Dictionary;
                    // The custom dictionary is passed in, so words added to it count as correct.
                    bool bIsCorrect = m_objWord.CheckSpelling(word, ref customDictionary, ref objOpt,
                        ref objOpt, ref objOpt, ref objOpt, ref objOpt,
                        ref objOpt, ref objOpt, ref objOpt, ref objOpt,
                        ref objOpt, ref objOpt);

                    if (!bIsCorrect)
                    {
                        Word.SpellingSuggestions ss = m_objWord.GetSpellingSuggestions(word, ref customDictionary,
                            ref objOpt, ref objOpt, ref objOpt, ref objOpt, ref objOpt, ref objOpt,
                            ref objOpt, ref objOpt, ref objOpt, ref objOpt, ref objOpt, ref objOpt);
                        StringCollection peSpellingSuggestionWords = new StringCollection();
                        foreach (Word.SpellingSuggestion suggestion in ss)
                        {
                            peSpellingSuggestionWords.Add(suggestion.Name);
                        }

                        SpellCheckerForm peSpellCheckerForm = new SpellCheckerForm();
                        SpellCheckerForm.replaceResult result = 
                            peSpellCheckerForm.DisplaySpellChecker(word, ref peSpellingSuggestionWords, ref Correction, hWnd);

                        switch (result)
                        {
                            // Returns the word unchanged and remembers nothing.
                            case SpellCheckerForm.replaceResult.Ignore:
                                break;
                            case SpellCheckerForm.replaceResult.IgnoreAll:
                                // Later occurrences, in any case, are then passed by the list
                                // check at the top.
                                m_Spelling_IgnoreWords.Add(word.ToLower());
                                break;
                            case SpellCheckerForm.replaceResult.Replace:
                                // Replaces this occurrence only.
                                Output.OutputString(OutputTag + " Replace '" + word + "' with '" + Correction + "'\n");
                                return Correction;
                            case SpellCheckerForm.replaceResult.ReplaceAll:
                                m_Spelling_ReplaceAllList.Add(word.ToLower(), Correction);
                                Output.OutputString(OutputTag + " Replace '" + word + "' with '" + Correction + "'\n");
                                return Correction;
                            // Appends the edited text, which may differ from the misspelt word, to
                            // the dictionary file as Unicode, and remembers it for this session.
                            case SpellCheckerForm.replaceResult.Add:
                                {
                                    // Open the file for appending
                                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(
                                        m_Dictionary.Path + "\\" + m_Dictionary.Name,
                                        true, System.Text.Encoding.Unicode))
                                    {
                                        sw.WriteLine(Correction);
                                        sw.Close();
                                    }

                                    m_Spelling_AddedWords.Add(Correction.ToLower());

                                    Output.OutputString("Add '" + word + "' to custom dictionary...\n");
                                    return Correction;
                                }
                            case SpellCheckerForm.replaceResult.Stop:
                                // null cannot be confused with any word, so it reports Stop.
                                return null;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Word and dialog errors are written to the output pane, and the original word
                    // is kept.
                    Output.OutputString(ex.ToString() + "\n");
                }
            }
            else
            {
                // A replace-all hit is logged in the same way as a manual replacement.
                Output.OutputString(OutputTag + " Replace '" + word + "' with '" + Correction + "'\n");
                return Correction;
            }

            return word;
        }
    }
}

/*
 * Checks the spelling of single words through an automated Word instance and reports to an EnvDTE
 * output window pane. The constructor starts Word, opens a blank document and registers a custom
 * dictionary. CheckWord consults the inherited ignore, added and replace-all lists before asking
 * Word, and shows a SpellCheckerForm only when Word rejects a word; the user's choice then updates
 * those lists or the dictionary file. Dispose quits Word, so it must come after the last
 * CheckWord, which depends on the Word instance and the dictionary that Dispose releases.
 */
using System;
using EnvDTE;
using System.Collections.Specialized;
using Microsoft.Office.Interop.Word;
using System.IO;

namespace BriviLix
{
    public class WordWrapper2003 : WordWrapper
    {
        /// <summary>
        /// The Word application, held for the object's lifetime and set to null by Dispose.
        /// </summary>
        private Microsoft.Office.Interop.Word.Application         m_objWord;
        /// <summary>
        /// Passed to every spelling check and suggestion request, and its Path and Name locate the
        /// file that the Add choice appends to.
        /// </summary>
        private Microsoft.Office.Interop.Word.Dictionary m_Dictionary;

        public WordWrapper2003() : base()
        {
            try
            {
                m_objWord = new Microsoft.Office.Interop.Word.ApplicationClass();

                //Add a new document (dummy)
                Object varNot = System.Reflection.Missing.Value;
                // Passing Missing.Value for all four optional arguments leaves each one at Word's
                // default.
                m_objWord.Documents.Add(ref varNot, ref varNot, ref varNot, ref varNot);

                // Add a custom dictionary.  
                Microsoft.Office.Interop.Word.Dictionaries objCustomDictionaries = m_objWord.CustomDictionaries;
                m_Dictionary = objCustomDictionaries.Add("CyreVik.dic");
                // Turning this off makes the dictionary apply to words in any language.
                m_Dictionary.LanguageSpecific = false;

                // Reached only if every step above succeeded; any exception is swallowed and
                // m_bValid is not set here, so callers must check it before using the wrapper.
                m_bValid = true;
            }
            catch (Exception)
            {
            }
        }


        public override void Dispose()
        {
            m_Dictionary = null;
            object varNot = null;
            // The constructor may have failed before Word started, which leaves this field null.
            if (m_objWord != null)
                m_objWord.Quit(ref varNot, ref varNot, ref varNot);
            m_objWord = null;
            base.Dispose();
        }


        public override string ToString()
        {
            return "Office 2003 spell checker";
        }


        /// <summary>
        /// Returns the word unchanged when it is accepted, ignored or hits an error, and returns
        /// the chosen text for Replace, ReplaceAll, Add and stored replace-all rules; it returns
        /// null only for Stop, so the caller can end the check.
        /// </summary>
        public override string CheckWord(string word, OutputWindowPane Output, IntPtr hWnd, string OutputTag)
        {
            // Every list is keyed by the lowercased word, so "Teh" and "teh" share one entry.
            if ( (!m_Spelling_IgnoreWords.Contains(word.ToLower())) && (!m_Spelling_AddedWords.Contains(word.ToLower())) )
            {
                // A null result means there is no replace-all rule for this word; otherwise the
                // stored text is used without asking Word.
                string ReplaceLine = m_Spelling_ReplaceAllList.Get(word.ToLower());

                if (ReplaceLine == null)
                {
                    try
                    {
                        object MissingValue = System.Reflection.Missing.Value;
                        // Held as an object because the interop signature takes the custom
                        // dictionary by reference.
                        object customDictionary = m_Dictionary;
                        bool IsCorrect = m_objWord.CheckSpelling(word, ref customDictionary, ref MissingValue, ref MissingValue,
                                                                 ref MissingValue, ref MissingValue, ref MissingValue,
                                                                 ref MissingValue, ref MissingValue, ref MissingValue,
                                                                 ref MissingValue, ref MissingValue, ref MissingValue);

                        if (IsCorrect == false)
                        {
                            SpellingSuggestions spelling_suggestions = m_objWord.GetSpellingSuggestions(word, ref customDictionary,
                                                                                                        ref MissingValue, ref MissingValue,
                                                                                                        ref MissingValue, ref MissingValue,
                                                                                                        ref MissingValue, ref MissingValue,
                                                                                                        ref MissingValue, ref MissingValue,
                                                                                                        ref MissingValue, ref MissingValue,
                                                                                                        ref MissingValue, ref MissingValue);

                            StringCollection suggestedList = new StringCollection();

                            foreach (SpellingSuggestion suggestion in spelling_suggestions)
                            {
                                suggestedList.Add(suggestion.Name);
                            }

                            SpellCheckerForm frm = new SpellCheckerForm();
                            // The form fills ReplaceLine with the text that the user chose or
                            // typed.
                            SpellCheckerForm.replaceResult frmresult = frm.DisplaySpellChecker(word, ref suggestedList, ref ReplaceLine,
                                                                                               hWnd);
                            switch (frmresult)
                            {
                                case SpellCheckerForm.replaceResult.Ignore:
                                    // Do Nothing
                                    break;

                                case SpellCheckerForm.replaceResult.IgnoreAll:
                                    m_Spelling_IgnoreWords.Add(word.ToLower());     // OK
                                    break;

                                case SpellCheckerForm.replaceResult.Replace:
                                    Output.OutputString(OutputTag + " Replace '" + word + "' with '" + ReplaceLine + "'\n");
                                    return ReplaceLine;

                                case SpellCheckerForm.replaceResult.ReplaceAll:
                                    // Stored under the lowercased word so that later calls return
                                    // the replacement without asking Word.
                                    m_Spelling_ReplaceAllList.Add(word.ToLower(), ReplaceLine);
                                    Output.OutputString(OutputTag + " Replace '" + word + "' with '" + ReplaceLine + "'\n");
                                    return ReplaceLine;

                                case SpellCheckerForm.replaceResult.Add:
                                    // Opens the file in append mode with Unicode encoding; the
                                    // line written is ReplaceLine, which is the text returned by
                                    // the form, not necessarily the original word.
                                    using (StreamWriter sw = new StreamWriter(m_Dictionary.Path + "\\" + m_Dictionary.Name, true, System.Text.Encoding.Unicode))  // True = Append
                                    {
                                        sw.WriteLine(ReplaceLine);
                                        sw.Close();
                                    }
                                    // Stored in lowercase so that the first test in this method
                                    // skips the word on later calls.
                                    m_Spelling_AddedWords.Add(ReplaceLine.ToLower());
                                    Output.OutputString("Add '" + word + "' to custom dictionary...\n");
                                    return ReplaceLine;

                                case SpellCheckerForm.replaceResult.Stop: 
                                    return null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from Word or from the file write are reported to the pane, and
                        // the method then returns the word unchanged.
                        Output.OutputString(ex.ToString() + "\n");
                    }
                }
                else  // Replace all 
                {
                    Output.OutputString(OutputTag + " Replace '" + word + "' with '" + ReplaceLine + "'\n");
                    return ReplaceLine;
                }
            }

            // Reached for listed words, correct words, Ignore, IgnoreAll and handled errors.
            return word;
        }
    }
}

// Word stand-in. Microsoft Word is a host program that BriviLix drives for spelling; it is not
// rebuilt here. This assembly holds only the members of Word's automation interface that the
// spelling wrappers call. It checks words and makes suggestions through WeCantSpell.Hunspell with
// the en_US hunspell dictionary in the folder named by DICPATH (by default Debian's
// /usr/share/hunspell), and a word also counts as correct when it stands in the custom
// dictionary passed in. Without the dictionary files it cannot start, as Word failing to start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WeCantSpell.Hunspell;

namespace Microsoft.Office.Interop.Word
{
    public class ApplicationClass : Application
    {
    }

    public class Application
    {
        private WordList m_Words;
        private readonly Documents m_Documents = new Documents();
        private readonly Dictionaries m_CustomDictionaries = new Dictionaries();

        public Application()
        {
            string folder = Environment.GetEnvironmentVariable("DICPATH") ?? "/usr/share/hunspell";
            m_Words = WordList.CreateFromFiles(Path.Combine(folder, "en_US.dic"), Path.Combine(folder, "en_US.aff"));
        }

        public Documents Documents { get { return m_Documents; } }
        public Dictionaries CustomDictionaries { get { return m_CustomDictionaries; } }

        public bool CheckSpelling(string Word, ref object CustomDictionary, ref object IgnoreUppercase, ref object MainDictionary,
            ref object CustomDictionary2, ref object CustomDictionary3, ref object CustomDictionary4, ref object CustomDictionary5,
            ref object CustomDictionary6, ref object CustomDictionary7, ref object CustomDictionary8, ref object CustomDictionary9,
            ref object CustomDictionary10)
        {
            if (m_Documents.Count == 0)
                throw new InvalidOperationException("This command is not available because no document is open.");
            Dictionary custom = CustomDictionary as Dictionary;
            return m_Words.Check(Word) || (custom != null && custom.Contains(Word));
        }

        public SpellingSuggestions GetSpellingSuggestions(string Word, ref object CustomDictionary, ref object IgnoreUppercase,
            ref object MainDictionary, ref object SuggestionMode, ref object CustomDictionary2, ref object CustomDictionary3,
            ref object CustomDictionary4, ref object CustomDictionary5, ref object CustomDictionary6, ref object CustomDictionary7,
            ref object CustomDictionary8, ref object CustomDictionary9, ref object CustomDictionary10)
        {
            SpellingSuggestions suggestions = new SpellingSuggestions();
            foreach (string suggestion in m_Words.Suggest(Word))
                suggestions.Add(new SpellingSuggestion(suggestion));
            return suggestions;
        }

        /// <summary>After Quit the application can no longer check spelling.</summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            m_Words = null;
        }
    }

    public class Documents
    {
        public int Count { get; private set; }

        public void Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            Count++;
        }
    }

    public class Dictionaries
    {
        public Dictionary Add(string FileName)
        {
            return new Dictionary(FileName);
        }
    }

    /// <summary>A custom dictionary: a UTF-16 file of one word a line, in the user's proofing
    /// folder, which is made when missing.</summary>
    public class Dictionary
    {
        internal Dictionary(string name)
        {
            Name = name;
            Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "UProof");
            Directory.CreateDirectory(Path);
        }

        public string Name { get; private set; }
        public string Path { get; private set; }
        public bool LanguageSpecific { get; set; }

        internal bool Contains(string word)
        {
            string file = System.IO.Path.Combine(Path, Name);
            return File.Exists(file) && Array.Exists(File.ReadAllLines(file, Encoding.Unicode),
                line => string.Equals(line.Trim(), word, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SpellingSuggestions : List<SpellingSuggestion>
    {
    }

    public class SpellingSuggestion
    {
        internal SpellingSuggestion(string name) { Name = name; }
        public string Name { get; private set; }
    }
}

/*
 * Re-indents a CAMEL source file with tabs, writing the result to a side file and then swapping it
 * in behind a .bak backup. Each line is trimmed, and a copy of it has its string literals, block
 * comments and line comments removed and is lowercased; only that copy is tokenized to decide the
 * indent, while the trimmed original is what gets written. Keyword lists set the level: section
 * keywords reset it, opening and closing keywords move it, and between the raw start and end
 * keywords only braces count. The block-comment flag, the current level and the raw and
 * continuation state carry from one line to the next, so lines must be handled in file order.
 */
using System;
namespace BriviLix
{
    /// <summary>
    /// The fields hold only keyword and delimiter lists. All running state lives in locals of
    /// FormatCAMELFile, so one instance can format several files in turn.
    /// </summary>
    class CAMELFormatter
    {
        /// <summary>
        /// Keywords count only as whole tokens. "endif;" yields "endif", but "endifx" matches
        /// nothing. Braces are not delimiters, so that a "{" or "}" standing apart is a token
        /// that the brace lists can match.
        /// </summary>
        char[] m_pszTokens = {' ', '\t', '-', '+', '/', '*', '(', ')', '[', ']', '<', '>', '=', '&', '|', '^', '%', '~', ',', ':', ';', '.', '!', '&', '#' };
        /// <summary>
        /// Opening keywords. Each one on a line counts +1 toward indenting the lines after it, and
        /// -1 when UnindentCAMELLine weighs the same line.
        /// </summary>
        string[] m_pszCAMELIndents = { "if", "for", "do", "while", "using", "{" };
        /// <summary>
        /// Closing keywords, the mirror of the list above, with 'until' closing 'do'. Matching is
        /// exact, so entries must be lowercase like the lowercased line copy they are compared
        /// with.
        /// </summary>
        string[] m_pszCAMELUnindents = { "endif", "endfor", "until", "endwhile", "endusing", "}" };

        /// <summary>
        /// Section keywords: a line holding any of them is written at level 0, and the lines after
        /// it start at level 1, whatever the level was before.
        /// </summary>
        string[] m_pszCAMELBlocks = { "algorithm", "presets", "exports", "imports", "locals" };
        /// <summary>
        /// Keywords written one level out from their branch body and then indented back in for the
        /// lines that follow.
        /// </summary>
        string[] m_pszCAMELBackOne = { "else", "elseif" };
        /// <summary>
        /// Keywords that switch to raw mode, in which only the C brace lists decide indenting.
        /// </summary>
        string[] m_pszCAMELStartRaw = { "beginraw", "rawblock" };
        /// <summary>
        /// Leaves raw mode and restores the level saved when raw mode began.
        /// </summary>
        string[] m_pszCAMELEndRaw = { "endraw" };

        /// <summary>
        /// Brace lists used only in raw mode. The CAMEL lists also contain the braces, so braces
        /// count outside raw mode too.
        /// </summary>
        string[] m_pszCIndents = { "{" };
        string[] m_pszCUnindents = { "}" };
        string[] m_pszCBlocks = { "public", "private", "protected" };

        /// <summary>
        /// Removes double-quoted literals so that keywords, comment markers and brackets inside
        /// them are not seen. Each pass cuts out the first pair of quotes with the text between
        /// them, puts one space in their place, and recurses until no quote remains. Example: 'x =
        /// "if" + y' becomes 'x =   + y', so the quoted 'if' no longer indents.
        /// </summary>
        private string RemoveStrings(string strLine)
        {
            // An escaped quote (backslash then quote) becomes a single quote first, so it neither
            // ends a literal early nor opens a new one.
            strLine = strLine.Replace("\\\"", "'");

            int iQuote1 = strLine.IndexOf("\"", 0);
            int iQuote2 = strLine.IndexOf("\"", iQuote1 + 1);

            string strLeft;
            if (iQuote1 != -1)
            {
                strLeft = strLine.Substring(0, iQuote1);
            }
            else
            {
                // With no quote the line is returned as it is, which ends the recursion.
                return strLine;
            }

            if (iQuote2 != -1)
            {
                iQuote2++;
                strLeft += " ";
                strLeft += strLine.Substring(iQuote2);
            }
            else
            {
                // An unclosed quote: everything from it on is treated as string text and dropped.
                return strLeft;
            }

            // Each pass removes one pair of quotes, so the recursion ends once no quote is left.
            return RemoveStrings(strLeft);
        }

        private string RemoveBlockComments(string strLine, ref bool bBlockComment)
        {
            int iBlockIndex;
            if (bBlockComment)
            {
                // Inside a comment carried over from an earlier line, everything up to a closing
                // marker is comment.
                iBlockIndex = 0;
            }
            else
            {
                iBlockIndex = strLine.IndexOf("/*", 0);
            }

            int iBlockEnd = -1;
            string strLeft;
            if (iBlockIndex != -1)
            {
                iBlockEnd = strLine.IndexOf("*/", iBlockIndex);
                strLeft = strLine.Substring(0, iBlockIndex);
                // Set before the end is looked for, so an unclosed comment leaves the flag on for
                // the next line.
                bBlockComment = true;
            }
            else
            {
                return strLine;
            }

            if (iBlockEnd != -1)
            {
                iBlockEnd += 2;
                strLeft += " ";
                strLeft += strLine.Substring(iBlockEnd);
                bBlockComment = false;
            }
            else
            {
                // With no closing marker, only the text before the comment survives and the flag
                // stays set.
                return strLeft;
            }

            // Recurses for further comments on the same line. The flag is clear here, so the next
            // search starts from a real opening marker.
            return RemoveBlockComments(strLeft, ref bBlockComment);
        }

        /// <summary>
        /// Drops everything from the first '//' on. It runs after the other two strippers, so a
        /// '//' inside a string literal or a block comment is already gone.
        /// </summary>
        private string RemoveComments(string strLine)
        {
            int iCommentIndex = strLine.IndexOf("//", 0);
            if (iCommentIndex != -1)
            {
                return strLine.Substring(0, iCommentIndex);
            }
            return strLine;
        }

        /// <summary>
        /// Decides whether the lines after this one go one level deeper. Each token adds one for an
        /// opening keyword or subtracts one for a closing keyword, and the result is true only when
        /// openings outnumber closings. Example: 'if a then b endif' nets 0 and returns false. 'if
        /// a' and 'if a if b' both return true, so the level rises by only one either way.
        /// </summary>
        private bool IndentCAMELLine(ref string strLine)
        {
            int iIndents = 0;
            Tokens tok = new Tokens(strLine, m_pszTokens);
            foreach (string strWord in tok)
            {
                System.Console.WriteLine(strWord);

                // A token is looked up in the closing list only when the opening list did not
                // match it.
                bool bFound = false;
                foreach (string indentItem in m_pszCAMELIndents)
                {
                    if (strWord == indentItem)
                    {
                        iIndents++;
                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                {
                    foreach (string indentItem in m_pszCAMELUnindents)
                    {
                        if (strWord == indentItem)
                        {
                            iIndents--;
                            break;
                        }
                    }
                }
            }

            return (iIndents > 0);
        }

        /// <summary>
        /// Mirror of IndentCAMELLine, used before the line is written: closing keywords count +1
        /// and opening ones -1. A line such as 'endif' is moved out one level itself, while 'endif
        /// if b' nets 0 and stays where it is.
        /// </summary>
        private bool UnindentCAMELLine(ref string strLine)
        {
            int iIndents = 0;
            Tokens tok = new Tokens(strLine, m_pszTokens);
            foreach (string strWord in tok)
            {
                System.Console.WriteLine(strWord);
                bool bFound = false;
                foreach (string indentItem in m_pszCAMELUnindents)
                {
                    if (strWord == indentItem)
                    {
                        iIndents++;
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    foreach (string indentItem in m_pszCAMELIndents)
                    {
                        if (strWord == indentItem)
                        {
                            iIndents--;
                            break;
                        }
                    }
                }
            }

            return (iIndents > 0);
        }

        /// <summary>
        /// Raw-mode counterpart of IndentCAMELLine that counts only braces: '{' adds one and '}'
        /// subtracts one, and the result is true when the net is above zero. A '{' alone gives 1,
        /// and '} else {' gives 0.
        /// </summary>
        private bool IndentCLine(ref string strLine)
        {
            int iIndents = 0;
            Tokens tok = new Tokens(strLine, m_pszTokens);
            foreach (string strWord in tok)
            {
                System.Console.WriteLine(strWord);

                bool bFound = false;
                foreach (string indentItem in m_pszCIndents)
                {
                    if (strWord == indentItem)
                    {
                        iIndents++;
                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                {
                    foreach (string indentItem in m_pszCUnindents)
                    {
                        if (strWord == indentItem)
                        {
                            iIndents--;
                            break;
                        }
                    }
                }
            }

            return (iIndents > 0);
        }

        /// <summary>
        /// Raw-mode counterpart of UnindentCAMELLine: '}' counts +1 and '{' -1. A '}' is not
        /// counted when 'else' appears after the first '}' in the line with no ';' after it.
        /// Example: for '} else {' the brace gives 0 and the '{' gives -1, so this method does not
        /// move the line out; the 'else' check in FormatCAMELFile moves it out one level instead.
        /// </summary>
        private bool UnindentCLine(ref string strLine)
        {
            int iIndents = 0;
            Tokens tok = new Tokens(strLine, m_pszTokens);

            foreach (string strWord in tok)
            {
                System.Console.WriteLine(strWord);
                int iFoundCount = 0;
                bool bFound = false;
                // unindent after checking for else
                foreach (string indentItem in m_pszCUnindents)
                {
                    if (strWord == indentItem)
                    {
                        iFoundCount++;
                        iIndents++;

                        int iTokenFound = 0;
                        // iFoundCount is reset for every token, so this loop runs once and finds
                        // the first brace in the line, searching from index 0.
                        for (int iList = 0; iList < iFoundCount; iList++)
                        {
                            iTokenFound = strLine.IndexOf(indentItem, iTokenFound);
                        }

                        // Temp fix to catch single line else statement
                        // endline char ';' is not being stripped
                        if (-1 != strLine.IndexOf("else", iTokenFound)
                            && -1 == strLine.IndexOf(";", iTokenFound))
                        {
                            // Cancels the +1 when 'else' follows the brace with no ';', as in '}
                            // else {'. With '} else x = 1;' the ';' keeps the +1 and the line
                            // moves out.
                            iIndents--;
                        }

                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                {
                    foreach (string indentItem in m_pszCIndents)
                    {
                        if (strWord == indentItem)
                        {
                            iIndents--;
                            break;
                        }
                    }
                }
            }

            return (iIndents > 0);
        }

        /// <summary>
        /// Returns true on the first token that equals any entry of Items, and false for a line
        /// with no such token, an empty line included.
        /// </summary>
        private bool CheckForItem(ref string strLine, string[] Items)
        {
            Tokens tok = new Tokens(strLine, m_pszTokens);
            
            foreach (string strWord in tok)
            {
                foreach (string itemString in Items)
                {
                    if (strWord == itemString)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Formats strFilename in place and returns true only when the formatted text has replaced
        /// the source. Each line follows a fixed order. The back-one and section checks, raw-mode
        /// switching and unindenting come before the line is written; continuation and indenting
        /// come after it. So a line that closes a block sits at the outer level, and a line that
        /// opens one keeps the level it had. Example: 'if x' at level 1 is written with one tab and
        /// raises the level to 2; a later 'endif' lowers it back to 1 before it is written.
        /// </summary>
        public bool FormatCAMELFile(string strFilename, EnvDTE.OutputWindowPane Output)
        {
            Output.OutputString("CAMEL Format: Start formatting " + strFilename + "\n");
            // Formatted output goes to a side file first. The source is replaced only after every
            // line has been written.
            string strTempName = strFilename + ".fixed";

            System.IO.StreamReader sr = new System.IO.StreamReader(strFilename);
            System.IO.StreamWriter sw = new System.IO.StreamWriter(strTempName);

            char[] trimTable = { ' ', '\t', '\n', '\r' };
            string pszLine, Line2;
            // Carries an unclosed block comment from one line to the next.
            bool bBlockComment = false;
            // True from a raw start keyword until the raw end keyword.
            bool bIndentRawCode = false;
            // True while a list whose line ends in ',' is open. It adds five extra levels.
            bool bContinuationLine = false;
            // Current indent in tabs. It applies to the line being written and is updated both
            // before and after that line.
            int iIndentBlock = 0;
            // Level saved when raw mode starts and restored when it ends.
            int iRawBlock = 0;

            while ((pszLine = sr.ReadLine()) != null)
            {
                // The original indentation is discarded here; only the computed tabs are put back.
                pszLine = pszLine.Trim(trimTable);
                Line2 = RemoveStrings(pszLine);
                Line2 = RemoveBlockComments(Line2, ref bBlockComment);
                Line2 = RemoveComments(Line2);
                // Lowercased so keyword matching ignores case; all the lists hold lowercase words.
                Line2 = Line2.ToLower();

                // skip over blank lines
                if (Line2.Length == 0 && iIndentBlock == 0)
                {
                    // At level 0, a blank or comment-only line is copied trimmed. Inside a block
                    // it goes on below and gets the block's tabs.
                    sw.WriteLine(pszLine);
                    continue;
                }

                // check for items to move back one
                bool bCheckedForItem = CheckForItem(ref Line2, m_pszCAMELBackOne);
                // 'else' and 'elseif' are written one level out and bumped back after writing. The
                // decrement is skipped at level 0, yet the later increment still runs, so an
                // 'else' at level 0 leaves the next lines at level 1.
                if (bCheckedForItem && iIndentBlock > 0)
                {
                    iIndentBlock--;
                }

                bool bIsRawBlock = false;
                bool bIsBlock = CheckForItem(ref Line2, m_pszCAMELBlocks);
                // A section keyword starts at column 0, discarding any level left by the previous
                // section.
                if (bIsBlock)
                {
                    // check for block start
                    iIndentBlock = 0;
                }
                else
                {
                    // The raw start keyword is looked for only outside raw mode, so a second start
                    // keyword inside a raw block does not overwrite the saved level.
                    if (!bIndentRawCode)
                    {
                        bIsRawBlock = CheckForItem(ref Line2, m_pszCAMELStartRaw);
                        if (bIsRawBlock)
                        {
                            // Remembers the level to return to at the raw end keyword.
                            iRawBlock = iIndentBlock;
                            bIndentRawCode = true;
                        }
                    }

                    if (bIndentRawCode)
                    {
                        // check for close raw block
                        if (CheckForItem(ref Line2, m_pszCAMELEndRaw))
                        {
                            // Back to the saved level; the CAMEL rules below then apply to this
                            // end line.
                            iIndentBlock = iRawBlock;
                            bIndentRawCode = false;
                        }

                        if (bIndentRawCode)
                        {
                            // raw style C or Javascript block
                            if (UnindentCLine(ref Line2))
                            {
                                // The decrement is skipped at level 0, so closing more than was
                                // opened cannot push the level below zero here.
                                if (iIndentBlock > 0)
                                {
                                    iIndentBlock--;
                                }
                            }
                        }
                        else
                        {
                            // reset to Camel indent style
                            if (UnindentCAMELLine(ref Line2))
                            {
                                if (iIndentBlock > 0)
                                {
                                    iIndentBlock--;
                                }
                            }
                        }
                    }
                    else
                    {
                        // An ordinary CAMEL line outside raw mode.
                        if (UnindentCAMELLine(ref Line2))
                        {
                            if (iIndentBlock > 0)
                            {
                                iIndentBlock--;
                            }
                        }
                    }
                }
                // write the string with as many tabs as iIndentBlock
                for (int iIndex = 0; iIndex < iIndentBlock; iIndex++)
                {
                    // pszLine is the trimmed original rather than the stripped copy, so strings,
                    // comments and case are written unchanged. A level of zero or less adds no
                    // tabs.
                    pszLine = "\t" + pszLine;
                }
                sw.WriteLine(pszLine);

                // check for an unindent continuation line
                Line2 = Line2.Trim(trimTable);
                // A line whose stripped text ends with ')' closes an open continuation and gives
                // back its five levels.
                if (Line2.Length > 0 && Line2.Substring(Line2.Length - 1) == ")")
                {
                    if (bContinuationLine)
                    {
                        bContinuationLine = false;
                        iIndentBlock -= 5;
                    }
                }

                // check for an indent continuation line
                if (Line2.Length > 0 && Line2.Substring(Line2.Length - 1) == ","
                    && !bContinuationLine)
                {
                    // Example: at level 1, 'call(a,' is written with one tab and moves the level
                    // to 6; then 'b)' is written with six tabs and moves it back to 1.
                    bContinuationLine = true;
                    iIndentBlock += 5;
                }

                if (bCheckedForItem)
                {
                    // Undoes the earlier decrement for 'else', so the branch body sits one level
                    // deeper than the 'else' line.
                    iIndentBlock++;
                }

                if (bIsBlock)
                {
                    // The lines after a section keyword sit at level 1.
                    iIndentBlock = 1;
                }
                else
                {
                    if (bIsRawBlock)
                    {
                        // The raw start line opens one level for the raw code, whatever braces it
                        // holds.
                        iIndentBlock++;
                    }
                    else
                    {
                        // In raw mode only braces open levels; outside it the CAMEL keywords do,
                        // and that includes the raw end line.
                        if (bIndentRawCode)
                        {
                            if (IndentCLine(ref Line2))
                            {
                                iIndentBlock++;
                            }
                        }
                        else
                        {
                            if (IndentCAMELLine(ref Line2))
                            {
                                iIndentBlock++;
                            }
                        }
                    }
                }
            }
            // Both streams are closed before any rename, since both the source and the side file
            // are moved below.
            sr.Close();
            sw.Close();

            try
            {
                // Clears an older backup so that the move below can reuse the .bak name. A failure
                // here is ignored and surfaces at that move.
                System.IO.File.Delete(strFilename + ".bak");
            }
            catch (Exception)
            {
            }
            try
            {
                // The source becomes the backup. If this fails nothing has been renamed, and false
                // is returned.
                System.IO.File.Move(strFilename, strFilename + ".bak");
            }
            catch (Exception)
            {
                Output.OutputString("CAMEL Format: Unable to backup source file.");
                // Without a backup the source is kept as it is.
                return false;
            }

            try
            {
                // After the move above, the source path normally no longer exists; this clears the
                // way for the move below.
                System.IO.File.Delete(strFilename);
            }
            catch (Exception)
            {
                Output.OutputString("CAMEL Format: Unable to copy formatted file to source file.");
                // next step will really die with a better message...
            }
            try
            {
                // Puts the formatted text under the source name.
                System.IO.File.Move(strTempName, strFilename);
                Output.OutputString("CAMEL Format: Complete.\n");

                return true;
            }
            catch (Exception)
            {
                Output.OutputString("CAMEL Format: Unable to copy formatted file to source file.");
                // On failure the backup is moved back to the source name, so the unformatted file
                // returns.
                System.IO.File.Move(strFilename + ".bak", strFilename);
            }

            return false;
        }
    }
}

/*
 * Splits a line into tokens on a set of delimiter characters and enumerates them with foreach.
 * String.Split keeps an empty token between adjacent delimiters, so 'if (a)' split on space and
 * parentheses yields 'if', '', 'a', ''. Empty tokens match none of the keyword lists. An empty
 * source still gives one empty token.
 */
using System;

namespace BriviLix
{
    public class Tokens : System.Collections.IEnumerable
    {

        #region Variables

        private string[] elements;

        #endregion

        #region Constructors

        public Tokens(string source, char[] delimiters)
        {
            elements = source.Split(delimiters);
        }

        #endregion

        public TokenEnumerator GetEnumerator()
        {
            return new TokenEnumerator(this);
        }

        System.Collections.IEnumerator
           System.Collections.IEnumerable.GetEnumerator()
        {
            return new TokenEnumerator(this);
        }

        public class TokenEnumerator : System.Collections.IEnumerator
        {
            private Tokens t;
            /// <summary>
            /// -1 means before the first token. Current reads elements[position], so it throws
            /// until MoveNext has returned true.
            /// </summary>
            private int position = -1;

            public TokenEnumerator(Tokens t)
            {
                this.t = t;
            }

            // Declare the MoveNext method 
            // required by IEnumerator: 
            public bool MoveNext()
            {
                // Advances while a next element exists. Once the end is reached, position stays on
                // the last index and MoveNext keeps returning false.
                if (position < t.elements.Length - 1)
                {
                    position++;
                    return true;
                }
                return false;
            }

            // Declare the Reset method 
            // required by IEnumerator: 
            public void Reset()
            {
                position = -1;
            }

            // Declare the Current property 
            // required by IEnumerator:
            public string Current
            {
                get
                {
                    return (t.elements[position]);
                }
            }

            // Declare the Current property 
            // required by IEnumerator: 
            // (explicit interface implementation): 
            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return (t.elements[position]);
                }
            }
        }
    }
}

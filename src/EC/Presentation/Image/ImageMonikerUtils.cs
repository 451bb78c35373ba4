/*
 * Turns image state lists into the strings that image monikers and candidate file names are built
 * from. GetStateCombinations expands states into every non-empty subset, joined by a delimiter,
 * with the larger subsets first. BaseImageProvider appends each of these after a "+" to build
 * candidates that run from most to least specific. GetStatesString and
 * GetSortedSearchableImageMonikerProperties sort states for ImageKey moniker creation and its
 * custom attribute lookup. NumberOperations and its sorter stand for each subset as a bit pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace RENRALIO.EC.Presentation.Image
{
    internal class ImageMonikerUtils
    {
        /// <summary>
        /// Example: states [A, B] with '+' yields "A+B" and then "A" and "B". Their relative order
        /// is not fixed.
        /// </summary>
        public static IList<string> GetStateCombinations(IList<string> states, char delimiter)
        {
            IList<string> stateCombs = new List<string>();
            List<NumberOperations> statePosCombs = new List<NumberOperations>();
            // Each counter from 0 to 2^n - 1 selects one subset through its set bits. With no
            // states the loop runs once, for 0, and the result is empty.
            for (int stateCombCountIndex = 0; stateCombCountIndex < Math.Pow(2.0, states.Count); stateCombCountIndex++)
            {
                NumberOperations numOperation = new NumberOperations(stateCombCountIndex, states.Count);
                statePosCombs.Add(numOperation);
            }

            // Sorts by the number of set bits, ascending. List.Sort is unstable, so subsets of the
            // same size keep no set order.
            statePosCombs.Sort(new NumberOperationsSorter());
            // Walks backwards so the largest subsets come first. It stops before index 0, which
            // after the sort holds 0, the empty subset.
            for (int combIndex = statePosCombs.Count - 1; combIndex > 0; combIndex--)
            {
                string currentState = string.Empty;
                for (int onBit = 0; onBit < statePosCombs[combIndex].OnBitPositions.Count; onBit++)
                {
                    // A position counts from the left of the padded binary string, so the leftmost
                    // bit maps to states[0]. For "10", that is A.
                    currentState += states[statePosCombs[combIndex].OnBitPositions[onBit]];
                    if (onBit < statePosCombs[combIndex].OnBitPositions.Count - 1)
                        currentState += delimiter.ToString();
                }
                if (!string.IsNullOrEmpty(currentState))
                    stateCombs.Add(currentState);
            }

            return stateCombs;
        }

        /// <summary>
        /// Provides a sorted string of states (valid image moniker property values), all as a string "+state1+state2+state3..."
        /// </summary>
        /// <param name="states"></param>
        /// <returns></returns>
        public static string GetStatesString(string[] states)
        {
            string strStateCombination = "";   
            if (null != states)    
            { 
                // Array.Sort reorders the caller's array in place. An input of ["b", "a"] returns
                // "+a+b", and null or empty returns "".
                Array.Sort(states);    
                foreach (string strState in states)     
                {       
                    strStateCombination = strStateCombination + "+" + strState;    
                }   
            }
            return strStateCombination;
        }

        /// <summary>
        /// Sorted states are joined with "_". For example, ["Expanded", "Collapsed"] gives
        /// ["Collapsed_Expanded", "Default"].
        /// </summary>
        public static IList<string> GetSortedSearchableImageMonikerProperties(string[] states)
        {
            IList<string> sortedMonikerPropertyNames = new List<string>();
            if (null != states)
            {
                if (states.Length != 0)
                {
                    Array.Sort(states);

                    string sortedMonikerStates = "";
                    for (int index = 0; index < states.Length; index++)
                    {
                        sortedMonikerStates += states[index];
                        if (index < states.Length - 1) sortedMonikerStates += "_";
                    }

                    if (sortedMonikerStates.Length > 0)
                        sortedMonikerPropertyNames.Add(sortedMonikerStates);
                 }
            }
            // "Default" is always the last entry, so a lookup that walks the list in order falls
            // back to it. Null or empty states give only ["Default"].
            sortedMonikerPropertyNames.Add("Default");

            return sortedMonikerPropertyNames;
        }

        private class NumberOperations
        {
            private const int base10 = 10;
            public int actualNumber;
            private int m_onBitCount;
            private List<int> m_OnBitPositions;

            public NumberOperations(int numberToHold, int bitPositionWidth)
            {
                actualNumber = numberToHold;
                m_OnBitPositions = new List<int>();
                // Padding to the state count lines string positions up with state indices. 0
                // converts to "" and pads to all zeros, which gives no set positions.
                string binaryString = DecimalToBase(actualNumber, 2).PadLeft(bitPositionWidth, '0');
                int onBitPosition = 0;
                int currentPosition = binaryString.IndexOf('1');
                while (currentPosition > -1)
                {
                    m_onBitCount++;
                    onBitPosition++;
                    m_OnBitPositions.Add(currentPosition);
                    currentPosition = binaryString.IndexOf('1', currentPosition + 1);
                }
            }

            /// <summary>
            /// Stores the remainders from the end of a 32-slot array, joins all the slots and trims
            /// the leading zeros. For example, 5 in base 2 gives "101", and 0 gives "".
            /// </summary>
            private static string DecimalToBase(int iDec, int numbase)
            {
                string strBin = "";
                char[] baseChars = new char[] { 'A', 'B', 'C', 'D', 'E', 'F' };
                int[] result = new int[32];
                int MaxBit = 32;
                while (iDec > 0)
                {
                    int rem = iDec % numbase;

                    result[--MaxBit] = rem;
                    iDec = iDec / numbase;
                }
                for (int i = 0; i < result.Length; i++)
                {
                    if ((int)result.GetValue(i) >= base10)
                    {
                        strBin = strBin + baseChars[((int)result.GetValue(i) % base10)].ToString();
                    }
                    else
                    {
                        strBin = strBin + result.GetValue(i);
                    }

                }
                //This removal is required only to just display, In Theory,Binary just needs 1s and 0s which we already have.
                strBin = strBin.TrimStart('0');
                return strBin;
            }
            public int OnBits
            {
                get { return m_onBitCount; }
            }
            public List<int> OnBitPositions
            {
                get { return m_OnBitPositions; }
            }

        }

        private class NumberOperationsSorter : IComparer<NumberOperations>
        {
            public int Compare(NumberOperations x, NumberOperations y)
            {
                // Orders by ascending count of set bits.
                return x.OnBits - y.OnBits;
            }
        }
    }
}

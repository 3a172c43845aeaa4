/*
 * Produces random lowercase letters and integers from one shared System.Random instance.
 */
using System;

namespace ObneTro.Lib.Utility
{
    public static class RandomGenerator
    {
        private static Random random = new Random();

        public static string GetRandomLetters(int count)
        {
            string text = "";
            for (int i = 0; i < count; i++)
            {
                text += GetRandomLetter();
            }

            return text;
        }

        public static int GetRandomNumber(int from, int to)
        {
            // Adds one so that `to` is inclusive, e.g. (1, 6) gives 1 to 6. `from` must not exceed
            // `to`.
            return random.Next(from, to + 1);
        }

        public static char GetRandomLetter()
        {
            // Adds 0–25 to 97, the code of 'a', giving 'a' to 'z'.
            return Convert.ToChar(97 + random.Next(0, 26));
        }

        public static int GetRandomNumber()
        {
            // The upper bound is exclusive, so this returns a digit from 0 to 9.
            return random.Next(0, 10);
        }
    }
}

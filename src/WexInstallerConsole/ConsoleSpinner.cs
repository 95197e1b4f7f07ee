/*
 * Draws a one-character spinner in place at the cursor, turned by a periodic timer while a
 * configuration runs.
 */
using System;

namespace WexInstallerConsole
{
    public class ConsoleSpinner
    {
        private int counter;

        public ConsoleSpinner()
        {
            counter = 0;
        }

        public void Turn()
        {
            counter++;
            // The counter is incremented first, so the first turn prints "-" (1 % 4 = 1), then
            // "\", "|", "/" and round again.
            switch (counter % 4)
            {
                case 0: Console.Write("/"); break;
                case 1: Console.Write("-"); break;
                case 2: Console.Write("\\"); break;
                case 3: Console.Write("|"); break;
            }
            // Moving the cursor back one column makes the next character overwrite this one.
            Console.SetCursorPosition(Console.CursorLeft - 1, Console.CursorTop);
        }
    }
}

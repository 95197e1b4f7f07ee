/*
 * Draws a rotating cursor: each Turn writes the next of four characters and moves the cursor back
 * one column so the next turn overwrites it.
 */
using System;

namespace MySql.Installer.Console
{
  public class ConsoleSpinner
  {
    private int _counter;

    public ConsoleSpinner()
    {
      _counter = 0;
    }

    public void Turn()
    {
      _counter++;
      // The counter is incremented before the switch, so the first turn draws "-" and the cycle is
      // "-", "\", "|", "/".
      switch (_counter % 4)
      {
        case 0: System.Console.Write("/"); break;
        case 1: System.Console.Write("-"); break;
        case 2: System.Console.Write("\\"); break;
        case 3: System.Console.Write("|"); break;
      }
      System.Console.SetCursorPosition(System.Console.CursorLeft - 1, System.Console.CursorTop);
    }
  }
}

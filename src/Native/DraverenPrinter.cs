/*
 * Groups access to the printer and fiscal storage of the connected device. The constructor sends a
 * model query, and the hardware type in the reply chooses the text line width. PrinterDirect
 * breaks text into lines of that width and sends each line as a separate print command.
 */
using System.Collections.Generic;

namespace Draveren.Native
{
    /// <summary>Устройство ККТ: версия, принтер и ФН</summary>
    public class DraverenPrinter
    {
        internal DraverenPrinter(CmdExecutor commands)
        {
            FV = commands.CmdGetModel().FV;
            // A hardware type of 8 gives 32 characters per line; any other value gives 48.
            PrtDirect = new PrinterDirect(commands, FV.HwType == 8 ? 32 : 48);   // лента 58 мм или 80 мм
            FsDirect = new FsDirect(commands);
        }

        public FactoryVersion FV { get; private set; }
        public PrinterDirect PrtDirect { get; private set; }
        public FsDirect FsDirect { get; private set; }
    }

    /// <summary>Прямая печать текста</summary>
    public class PrinterDirect
    {
        private readonly CmdExecutor _commands;
        private readonly int _lineWidth;

        internal PrinterDirect(CmdExecutor commands, int lineWidth)
        {
            _commands = commands;
            _lineWidth = lineWidth;
        }

        /// <summary>Печать текста с переносом строк по ширине ленты; fontIndex - режим печати (CmdExecutor.PrintTextMode)</summary>
        public void SendAdjustedText(string text, int fontIndex)
        {
            foreach (string line in Adjust(text ?? string.Empty, _lineWidth))
                _commands.CmdPrintText((CmdExecutor.PrintTextMode)fontIndex, line);
        }

        private static IEnumerable<string> Adjust(string text, int width)
        {
            // CRLF is turned into LF before splitting, and trailing spaces are dropped from each
            // source line.
            foreach (string source in text.Replace("\r\n", "\n").Split('\n'))
            {
                string rest = source.TrimEnd();
                while (rest.Length > width)
                {
                    // The search runs backward from index width. For example, with width 10,
                    // "hello world again" is cut at index 5, giving "hello", then "world" and
                    // "again".
                    int cut = rest.LastIndexOf(' ', width);
                    // When there is no space, or only one at index 0, the line is cut hard at the
                    // width.
                    if (cut <= 0)
                        cut = width;
                    yield return rest.Substring(0, cut).TrimEnd();
                    rest = rest.Substring(cut).TrimStart();
                }
                // An empty source line yields an empty string, so blank lines are still sent for
                // printing.
                yield return rest;
            }
        }
    }
}

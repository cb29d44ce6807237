/*
 * Run options: printer-error retry count and delay, grouped in one nested object.
 */
namespace Draveren.Native
{
    public class RunConfig
    {
        public class RepeatOnPrinterErrorConfig
        {
            public int Count;
            public int Delay;
        }

        public RepeatOnPrinterErrorConfig RepeatOnPrinterError;
    }
}

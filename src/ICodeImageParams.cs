/*
 * Image settings for PrintCodeImageEx. HRPosition and HorizontalAlignment are raw bytes, not enum
 * types.
 */
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface ICodeImageParams
    {
         Int32 Width { get; set; }
         Int32 Height { get; set; }
         Byte HRPosition { get; set; }
         Byte HorizontalAlignment { get; set; }
    }
}

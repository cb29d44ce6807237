/*
 * Holds firmware type, firmware build and hardware type as integers.
 */
namespace Draveren.Native
{
    public class FactoryVersion
    {
        public int FwType;
        public int FwBuild;
        public int HwType;
    }
}

/*
 * Entry states: added, storned, or the storno entry itself, numbered 0 to 2.
 */
using System.ComponentModel;

namespace Draveren.Model
{
    public enum EntryDisposition
    {
        [Description("Добавлена")]
        Added,

        [Description("Сторноирована")]
        Storned,

        [Description("Сторнирующая")]
        Storno
    }
}

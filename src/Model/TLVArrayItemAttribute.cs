/*
 * Field attribute holding one name. AllowMultiple is false, so a field carries at most one.
 */
using System;

namespace Draveren.Model
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class TLVArrayItemAttribute : Attribute
    {
        public TLVArrayItemAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

/*
 * Exception type for driver errors, with factory members that build messages for common failures.
 * Each factory property or method creates a new instance on every call. The Serializable attribute
 * and the protected serialization constructor let the exception be serialized, as when it crosses
 * a remoting boundary.
 */
using System;
using System.Runtime.Serialization;

namespace Draveren
{
    [Serializable]
    public class EcrException : Exception
    {
        public EcrException(string message)
            : base(message)
        {
        }

        public EcrException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected EcrException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// This is a property rather than a cached instance. Each read creates a new exception with
        /// its own stack trace once thrown.
        /// </summary>
        public static EcrException ReceiptAlreadyFinished
        {
            get { return new EcrException("Документ уже завершён"); }
        }

        public static EcrException EntryAlreadyFinished
        {
            get { return new EcrException("Позиция документа уже завершена"); }
        }

        /// <summary>
        /// The quantity is appended through decimal.ToString with the current culture. Under a
        /// Russian culture, -1.5 appears as "-1,5".
        /// </summary>
        public static EcrException QuantityMustBePositive(decimal quantity)
        {
            return new EcrException("Количество должно быть больше нуля: " + quantity);
        }

        public static EcrException ValueMustBePositive(decimal value)
        {
            return new EcrException("Значение должно быть больше нуля: " + value);
        }

        public static EcrException RequisitAlreadyAdded(string requisiteName)
        {
            return new EcrException("Реквизит [" + requisiteName + "] уже добавлен");
        }

        public static EcrException Unsupported()
        {
            return new EcrException("Операция не поддерживается ККТ");
        }

        public static EcrException UnsupportedFfd(uint ffdVersion)
        {
            return new EcrException("Операция не поддерживается для версии ФФД " + ffdVersion);
        }

        /// <summary>
        /// The length is included as given, so the message names both the argument and the rejected
        /// length.
        /// </summary>
        public static EcrException InvalidArgumentLength(string argumentName, int length)
        {
            return new EcrException("Недопустимая длина аргумента [" + argumentName + "]: " + length);
        }
    }
}

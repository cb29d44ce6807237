using System;
using System.Collections.Generic;
using System.Reflection;

namespace Draveren
{
    /// <summary>
    /// Базовый класс для контейнеров различного рода информации
    /// </summary>
    internal abstract class AutoContainerBase
    {
        /// <summary>
        /// Копирует совпадающие по имени реквизиты объекта источника.
        /// Используется для получения данных из входных аргументов
        /// </summary>
        /// <param name="source">Источник</param>
        /// <param name="logWriter">Запись в лог</param>
        protected AutoContainerBase(object source, ILogWriter logWriter = null)
        {
            if (source == null)
                return;
            // Если объект источника - родная СОМ-ка, используем рефлексию диспетчера
            Type typeSource = source.GetType().IsCOMObject ? DispatchUtility.GetType(source, true) : source.GetType();
            // Формируем словарь из итерируемых объектов текущего контейнера
            Dictionary<string, FieldInfo> dctTranslator = new Dictionary<string, FieldInfo>();
            // Only public fields of the concrete container are targets; they are matched to source
            // properties by exact name.
            foreach (FieldInfo fi in this.GetType().GetFields())
                dctTranslator.Add(fi.Name, fi);
            // Итерация по реквизитам источников
            foreach (PropertyInfo pi in typeSource.GetProperties())
            {
                // A source property with no matching field is not an error, only a trace entry.
                if (dctTranslator.ContainsKey(pi.Name))
                {
                    object value = pi.GetValue(source, null);
                    FieldInfo fi = dctTranslator[pi.Name];
                    try
                    {
                        // Enum fields receive the value as a byte, so the source value must
                        // convert to 0..255 or the conversion error is wrapped below.
                        if (fi.FieldType.IsEnum)
                            fi.SetValue(this, Convert.ToByte(value));
                        else
                            fi.SetValue(this, value);
                    }
                    catch (Exception ex)
                    {
                        throw new EcrException("Не соотвествие ожидаемого значения или типа дополнительного реквизита ФД [" + pi.Name + "=" + value.ToString() + "]. Исходный тип " + pi.PropertyType.ToString() + ". Целевой тип " + fi.FieldType.ToString(), ex);
                    }

                }
                else if (logWriter != null)
                    logWriter.Trace("Имя [" + pi.Name + "] реквизита источника " + source.GetType().ToString() + " не найдено в " + this.GetType().ToString() + ".", EcrCtrlConfig.LogLevel.general);
            }
        }
    }
}

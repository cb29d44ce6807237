// Стенд вместо аппаратуры ККТ: загрузка ПО (команды FwUpload, Reset, раскладка данных - в src/Native/EcrCommand.cs).
// Образ принимается частями подряд; с последней частью образа ПО (номер 0) стенд сообщает в GetModel его тип и сборку.
using System;
using System.IO;

namespace Stand
{
    partial class Device
    {
        /// <summary>Принимаемый образ: номер, длина, принятые части</summary>
        byte _fwImage;
        uint _fwLength;
        MemoryStream _fwReceived;

        void FwUpload(BinaryReader r)
        {
            byte image = r.ReadByte();
            ushort type = r.ReadUInt16(), build = r.ReadUInt16();
            uint length = r.ReadUInt32(), offset = r.ReadUInt32();
            byte[] part = ReadBytes(r);
            if (offset == 0)
            {
                _fwImage = image;
                _fwLength = length;
                _fwReceived = new MemoryStream();
            }
            if (_fwReceived == null || image != _fwImage || length != _fwLength || offset != _fwReceived.Length || offset + part.Length > length)
                throw new DeviceException(Rc.InvalidParams);

            _fwReceived.Write(part, 0, part.Length);
            if (_fwReceived.Length < length)
                return;
            _fwReceived = null;
            Console.Error.WriteLine("Принят образ {0} ПО {1}.{2}: {3} байт", image, type, build, length);
            if (image == 0)
            {
                FwType = type;
                FwBuild = build;
            }
        }

        void Reset()
        {
            _fwReceived = null;
            Console.Error.WriteLine("Перезапуск ККТ: ПО {0}.{1}", FwType, FwBuild);
        }
    }
}

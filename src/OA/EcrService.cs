using Draveren.Ecr;
using Draveren.Native;
using System;

namespace Draveren.OA
{
    /// <summary>
    /// Adapter exposing the device's service commands through IEcrServiceOA. Each call runs inside
    /// LoggedRun.
    /// </summary>
    public class EcrService : EcrContext, IEcrServiceOA
    {
        internal EcrService(EcrCtrl factory) : base(factory) { }

        /// <summary>
        /// Отправить в ОФД отчет
        /// </summary>
        public void FSReport()
        {
            LoggedRun(() =>
            {
                Ecr.Service.BeginReportFs("").Complete();
            });
        }
        
        /// <summary>
        /// Загрузить одну или несколько логотипов в ККТ
        /// </summary>
        /// <param name="FilePaths">файлы логотипов, разделенные переносом строки</param>
        public void LoadImages(string FilePaths)
        {
            LoggedRun(() =>
            {
                // Splitting on both CR and LF with empty entries removed means CRLF line ends and
                // blank lines never yield an empty path.
                var paths = FilePaths.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Ecr.Service.LoadPictures(paths);
            });
        }

        public void PrintCodeImageEx(string value, string symbologyName, ICodeImageParams imageParams)
        {
            LoggedRun(() =>
            {
                // Parsing ignores case, so "qr" and "QR" both work. A name missing from
                // CodeSymbology throws ArgumentException inside LoggedRun.
                var symbology = (CodeSymbology)Enum.Parse(typeof(CodeSymbology), symbologyName, true);
                var img = Ecr.Service.CodeImager.Create(symbology);
                // A QR code's width is never set here; only its height, position and alignment
                // come from imageParams.
                if (symbology != CodeSymbology.QR)
                    img.Width = imageParams.Width;
                img.Height = imageParams.Height;
                // Both values are cast directly, so their numbers must match HRPositionKind and
                // HAlignmentKind.
                img.HRPosition = (HRPositionKind)imageParams.HRPosition;
                img.HorizontalAlignment = (HAlignmentKind)imageParams.HorizontalAlignment;
                img.Print(value);
            });

        }


        /// <summary>
        /// Напечатать штрихкод (изображение)
        /// </summary>
        /// <param name="value">штрихкод</param>
        /// <param name="symbologyName">тип штрихкода: "QR", "EAN8", "EAN13", "CODE128", "UPCA", "UPCE", "ITF"</param>
        /// <param name="size">В случае QR - высота, в остальных - ширина</param>
        public void PrintCodeImage(string value, string symbologyName, byte size)
        {            
            LoggedRun(() =>
            {
                var symbology = (CodeSymbology)Enum.Parse(typeof(CodeSymbology), symbologyName, true);

                var img = Ecr.Service.CodeImager.Create(symbology);
                // One size byte drives a single dimension: the height for QR, the width for every
                // other symbology.
                if (symbology == CodeSymbology.QR)
                    img.Height = size;
                else
                    img.Width = size;                

                img.Print(value);
            });
        }

      /// <summary>
      /// Открыть/закрыть денежный ящик, если он подключен
      /// </summary>
        public void OpenDrawer()
        {
            LoggedRun(() => Ecr.Commands.CmdOpenDrawer(0));
        }

        /// <summary>
        /// Напечатать заголовок чека
        /// </summary>
        public void PrintHeader(CmdExecutor.DocEndMode mode)
        {
            LoggedRun(() =>
            {

                Ecr.Service.Header.Print(mode);
            });
        }

        /// <summary>
        /// Напечатать завершающую часть чека
        /// </summary>
        public void PrintFooter(CmdExecutor.DocEndMode mode)
        {
            LoggedRun(() =>
            {

                Ecr.Service.Footer.Print(mode);
            });
        }

        /// <summary>
        /// Установка реквизитов платежного устройства
        /// </summary>
        /// <param name="index">Номер (ID) платежного устройства, 0 - Cash, другие - на усмотрение продавца</param>
        /// <param name="name">Наименование платежного устройства, поддддерживаемой ККМ, напр.: {'Cash','cash','nonCash'} и т.д.</param>
        public void SetTender(byte index, string name, byte reserved)
        {
            LoggedRun(() =>
            {
                // The mode comes only from the index: 0 is cash and any other index is non-cash.
                // The reserved argument is not passed on.
                Ecr.Service.SetTender(index, new CmdExecutor.TenderInfo()
                {
                    Mode = index == 0 ? CmdExecutor.TenderType.Cash : CmdExecutor.TenderType.NonCash, // других вариантов не бывает                    
                    Name = name,
                });
            });
        }

        /// <summary>
        /// Установить параметр работы ККМ
        /// </summary>
        /// <param name="index">Номер (код) параметра</param> 
        /// <param name="value">Значение параметра</param>
        public void SetParameter(ushort index, string value)
        {
            LoggedRun(() =>
            {
                // The index is cast straight to ParameterCode, so callers must pass a number that
                // the enum defines.
                Ecr.Service.SetParameter((CmdExecutor.ParameterCode)index, value);
            });
        }
    }
}

using System;
using Draveren.Native;
using Fs.Native;

namespace Draveren.Ecr
{
    /// <summary>Сервисные функции ККТ</summary>
    public class Service : EcrContext
    {
        internal Service(EcrCtrl factory) : base(factory)
        {
            Header = new Cliche(factory, true);
            Footer = new Cliche(factory, false);
            CodeImager = new CodeImageCreator(factory);
        }

        public CodeImageCreator CodeImager { get; private set; }
        public Cliche Header { get; private set; }
        public Cliche Footer { get; private set; }
        public int DefaultFontIndex { get { return 0; } }

        public Register BeginRegistration(EcrOperator operat) { throw new NotImplementedException("Step 3"); }
        public RegChange BeginRegChange(EcrOperator operat) { throw new NotImplementedException("Step 3"); }
        public Register BeginChangeFs(EcrOperator operat) { throw new NotImplementedException("Step 3"); }
        public CloseFs BeginCloseFs(EcrOperator operat) { throw new NotImplementedException("Step 3"); }
        public ReportFs BeginReportFs(string operatorName) { throw new NotImplementedException("Step 3"); }

        public void AbortDoc(CmdExecutor.DocEndMode mode = CmdExecutor.DocEndMode.Default) { throw new NotImplementedException("Step 2"); }
        public string GetParameter(CmdExecutor.ParameterCode code) { throw new NotImplementedException("Step 2"); }
        public void SetParameter(CmdExecutor.ParameterCode code, string value) { throw new NotImplementedException("Step 2"); }
        public void SetTender(byte index, CmdExecutor.TenderInfo info) { throw new NotImplementedException("Step 2"); }
        public void LoadPictures(string[] filePaths) { throw new NotImplementedException("Step 2"); }
    }

    /// <summary>Клише: заголовок или подвал документа</summary>
    public class Cliche : EcrContext
    {
        private readonly bool _header;

        internal Cliche(EcrCtrl factory, bool header) : base(factory)
        {
            _header = header;
        }

        public void SetText(string text) { throw new NotImplementedException("Step 2"); }
        public void Print(CmdExecutor.DocEndMode mode) { throw new NotImplementedException("Step 2"); }
    }
}

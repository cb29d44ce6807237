namespace Draveren.Fw16WS
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    public delegate void PushReceiptCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}

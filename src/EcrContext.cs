/*
 * Base for objects that act on the device through an EcrCtrl, adding helpers for fiscal document
 * registration and for call tracing. LoggedRun wraps an operation. TraceEnter records the entry
 * only for calls arriving from another assembly, and on failure Trace writes an error line naming
 * the caller before the exception is rethrown unchanged.
 */
namespace Draveren
{
    public abstract class EcrContext : FfdDependency
    {
        protected EcrContext(EcrCtrl ecr) : base(ecr)
        {
        }

        protected EcrCtrl Ecr { get { return _ecr; } }

        protected Native.CmdExecutor Commands { get { return _ecr.Commands; } }

        /// <summary>
        /// Throws InvalidOperationException when the controller has no Fdm. The finally block runs
        /// CriticalExit even when AddDocument throws, so every CriticalEnter gets its matching
        /// exit.
        /// </summary>
        protected Fs.Native.IFiscalRequisite AddDocument(Draveren.Model.FiscalDocument model)
        {
            var fdm = this.Ecr.Fdm;
            if (fdm == null)
                throw new System.InvalidOperationException();

            fdm.CriticalEnter();
            try
            {
                return fdm.AddDocument(model);
            }
            finally
            {
                fdm.CriticalExit();
            }
        }

        /// <summary>
        /// Frame 0 is this method, 1 is LoggedRun, 2 is the method that called LoggedRun and 3 is
        /// that method's caller. When frame 3 belongs to this assembly nothing is traced; otherwise
        /// frame 2 is logged with the caller's first module name, or "caller?" when no assembly is
        /// found.
        /// </summary>
        private void TraceEnter()
        {
            var myAsm = System.Reflection.Assembly.GetExecutingAssembly();

            var asm = new System.Diagnostics.StackFrame(3).GetMethod()?.DeclaringType?.Assembly;

            string name = "caller?";
            if (asm != null)
            {
                if (asm.Equals(myAsm))
                    return;

                name = asm.GetModules()[0].Name;
            }

            System.Diagnostics.StackFrame sf = new System.Diagnostics.StackFrame(2);
            Trace($"[from {name}]", sf);
        }

        /// <summary>
        /// Writes "Type [Method]: text" at general level for the given frame, or for Trace's own
        /// caller when no frame is passed. Does nothing while LogPos is null.
        /// </summary>
        private void Trace(string text, System.Diagnostics.StackFrame sf = null)
        {
            if (this.Ecr.LogPos == null)
                return;

            if (sf == null)
                sf = new System.Diagnostics.StackFrame(1);

            var mi = sf.GetMethod();
            string mName = mi.Name;
            System.Type type = mi.DeclaringType;

            this.Ecr.LogPos.Trace($"{type} [{mName}]: {text}", EcrCtrlConfig.LogLevel.general);
        }

        internal void LoggedRun(System.Action action)
        {
            int skipCount = 1;
            try
            {
                TraceEnter();
                action();
                return;
            }
            catch (RetCodeException ex)
            {
                // Frame 1 here is the caller of LoggedRun, so the line names the wrapped
                // operation; throw; rethrows with the original stack intact.
                Trace($"Error={ex.Message}; [cmd={ex.Command}, rc={ex.RetCode}]", new System.Diagnostics.StackFrame(skipCount));
                throw;
            }
            catch (System.Exception ex)
            {
                Trace($"Error={ex.Message}; [source={ex.Source}]", new System.Diagnostics.StackFrame(skipCount));
                this.Ecr.LogPos?.Trace(ex);
                throw;
            }
        }

        internal T LoggedRun<T>(System.Func<T> function)
        {
            int skipCount = 1;
            try
            {
                TraceEnter();
                return function();
            }
            catch (RetCodeException ex)
            {
                Trace($"Error={ex.Message}; [cmd={ex.Command}, rc={ex.RetCode}]", new System.Diagnostics.StackFrame(skipCount));
                throw;
            }
            catch (System.Exception ex)
            {
                Trace($"Error={ex.Message}; [source={ex.Source}]", new System.Diagnostics.StackFrame(skipCount));
                this.Ecr.LogPos?.Trace(ex);
                throw;
            }
        }
    }
}

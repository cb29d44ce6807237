using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Draveren.OneC
{
	/// <summary>
	/// Only the first ExposeAttribute of a member is read, and only on public methods and
	/// properties.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Parameter)]
	public class ExposeAttribute : Attribute
	{
		public readonly string AliasRu;
		/// <summary>
		/// Synonym of method [in russian] for 1c
		/// </summary>
		/// <param name="aliasRu">russian synonym</param>
		public ExposeAttribute(string aliasRu)
		{
			AliasRu = aliasRu;
		}
	}

	/// <summary>
	/// Message reads the wrapped exception, so source must not be null; code defaults to -1.
	/// </summary>
	class ErrorInfo 
	{
		private int _code;
		private Exception _source;

		public ErrorInfo(Exception source, int code = -1)
		{
			_source = source;
			_code = code;
		}

		public int Code
		{
			get
			{
				return _code;
			}
		}

		public string Message
		{
			get
			{
				return _source.Message;
			}
		}
	}

	/// <summary>
	/// Pairs a member with its alias; its position in the owning list is the id handed to the host.
	/// </summary>
	class Expose<T> where T : MemberInfo
	{
		public string Alias;
		public T Info;
	}




	
    /// <summary>
	/// Abstract component-class, that extend 1c
	/// </summary>
	[ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
	public abstract class ComponentBase : IInitDone, ILanguageExtender
	{
		/// <summary>
		/// Log file
		/// </summary>
		protected static StreamWriter _tracer = null;
		/// <summary>
		/// Count of initialized instances sharing the log file
		/// </summary>
		private static int _tracerUsers;
		/// <summary>
        /// Method [Init] connection-object may be IAsyncEvent and IStatusLine, store it for use in heir object
        /// </summary>
        private IAsyncEvent asyncevent;
		/// <summary>
        /// Method [Init] connection-object may be IAsyncEvent and IStatusLine, store it for use in heir object
        /// </summary>
        private IStatusLine statusline;
		/// <summary>
        /// List of methods, exposed to 1c
        /// </summary>
        private List<Expose<MethodInfo>> _exposeMethods = new List<Expose<MethodInfo>>();
		/// <summary>
        /// List of properties, exposed to 1c
        /// </summary>
        private List<Expose<PropertyInfo>> _exposeProperties = new List<Expose<PropertyInfo>>();
		/// <summary>
		/// Component name, for 1c. Should be overridden in heir object
		/// </summary>
		protected abstract string ComponentName { get; }
		/// <summary>
		/// Event handling method Init
		/// </summary>
		public event InitEventHandler InitEvent;
		/// <summary>
		/// Event handling method Done
		/// </summary>
		public event DoneEventHandler DoneEvent;

		/// <summary>
        /// Async calling access
        /// </summary>
        protected IAsyncEvent Async
        {
            get { return asyncevent; }
        }
		/// <summary>
		/// StatusLine calling access
		/// </summary>
		protected IStatusLine StatusLine
		{
			get { return statusline; }
		}
		/// <summary>
		/// skipFrames 1 names the direct caller of this method in the log. Exceptions are logged
		/// and rethrown with their original stack, and COM interop then reports them to the host as
		/// a failed HRESULT.
		/// </summary>
		private T _loggedRun<T>(Func<T> func, int skipFrames = 1)
		{
			try
			{
				if (_tracer != null)
				{
					var frame = new StackFrame(skipFrames); // caller info
					string info = GetType().FullName + ":" + frame.GetMethod()?.Name;
					_tracer.WriteLine($"{DateTime.Now.TimeOfDay}\t{info}");
				}
				return func();
			}
			catch (Exception ex)
			{
				if (_tracer != null) _tracer.WriteLine(ex.ToString());
				throw;
			}
		}
		private void _loggedRun(Action action)
		{
			// The wrapping delegate adds a frame, so the interface method sits two frames up,
			// hence skipFrames 2.
			this._loggedRun(new Func<object>(() => { action(); return null; }), 2);
		}

		private string _logRoot;
		protected string LogRoot
		{
			get { return _logRoot ?? (_logRoot = Utils.LocalAppDataFolder); }
		}

		/// <summary>
        /// Initialize connection-object, and register event handlers
        /// </summary>
		void IInitDone.Init([MarshalAs(UnmanagedType.IDispatch)] object connection)
		{
			// The writer and its user count are static, so every ComponentBase subclass in the
			// process shares one file. CreateText truncates it, so a new log starts whenever Init
			// runs after the last Done.
			if (_tracer == null)
			{
				string path = Path.Combine(Directory.CreateDirectory(LogRoot).FullName, "Draveren1C.log");
				_tracer = File.CreateText(path);
				_tracer.AutoFlush = true;
				_tracer.WriteLine(DateTime.Now);
			}
			// Counted before the casts below, so an Init that throws still holds a reference.
			_tracerUsers++;
			_tracer.WriteLine(new string('-', 40));
			this._loggedRun(() => 
			{ 
				// Each cast throws InvalidCastException if the connection lacks that interface;
				// inside the logged run the failure is written to the log first.
				asyncevent = (IAsyncEvent)connection; 
				statusline = (IStatusLine)connection;
				// Raise InitEvent event handler
				if (InitEvent != null)
					InitEvent();
			});
		}

		/// <summary>
        /// Return version of current addin to 1c. Example: 2000
        /// </summary>
		void IInitDone.GetInfo([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref object[] info)
		{
			// The empty action only records the call in the log; it binds to the Action overload.
			this._loggedRun(() => { });
			// Only the first slot is written; the caller supplies the array.
			info[0] = 2001;
		}

		/// <summary>
        /// Standard unload procedure
        /// </summary>
		void IInitDone.Done()
		{
			// Without a live log, for example with no prior Init, Done does nothing, not even
			// raise DoneEvent.
			if (_tracer == null) return;
			this._loggedRun(() => 
			{
				// Raise DoneEvent event handler
				if (DoneEvent != null)
					DoneEvent();
			});
			// The last Done closes the shared file; the next Init recreates it.
			if (--_tracerUsers == 0) { _tracer.Close(); _tracer = null; }
		}

		/// <summary>
        /// Return name of component-class to 1c. Example: SampleComponent
        /// </summary>
		void ILanguageExtender.RegisterExtensionAs([MarshalAs(UnmanagedType.BStr)] ref string extensionName)
		{
			extensionName = this._loggedRun(() =>
			{
				// Determine list of exposeated methods by reflection
				_exposeMethods = new List<Expose<MethodInfo>>();
				// Lists are rebuilt on every registration, in reflection order, and ids handed out
				// earlier index into them. Before the first call both lists are empty. GetMethods
				// returns only public members, static and inherited ones included.
				foreach (var method in GetType().GetMethods())
				{
					var atts = method.GetCustomAttributes(typeof(ExposeAttribute), true);
					if (atts.Length > 0)  // is marked only
					{
						_exposeMethods.Add(new Expose<MethodInfo>
						{
							Alias = ((ExposeAttribute)atts[0]).AliasRu,
							Info = method
						});
					}
				}

				// Determine list of exposeated properties by reflection
				_exposeProperties = new List<Expose<PropertyInfo>>();
				foreach (var prop in GetType().GetProperties())
				{
					var atts = prop.GetCustomAttributes(typeof(ExposeAttribute), true);
					if (atts.Length > 0) // is marked only
					{
						_exposeProperties.Add(new Expose<PropertyInfo>
						{
							Alias = ((ExposeAttribute)atts[0]).AliasRu,
							Info = prop
						});
					}
				}
				// Return componetns name to 1c
				return ComponentName;
			});	
		}

		/// <summary>
        /// Return count of exposeated properties. This method calls by 1c before call any other method with properties
        /// </summary>
		void ILanguageExtender.GetNProps(ref int props)
		{
			props = this._loggedRun(() =>
			{
				return _exposeProperties.Count;
			});
		}

		/// <summary>
        /// Return property id by 1c-property name. This method calls by 1c, before call GetPropVal, and SetPropVal
        /// </summary>
		void ILanguageExtender.FindProp([MarshalAs(UnmanagedType.BStr)] string propName, ref int propNum)
		{
			propNum = this._loggedRun(() =>
			{
				// The alias or the CLR name matches, compared ordinally and case-sensitively; the
				// first match in list order wins.
				int num = _exposeProperties.FindIndex(e => e.Alias == propName || e.Info.Name == propName);
				if (num < 0)
				{
					// The exception reaches the host as a failed call.
					throw new Exception("Свойство [" + propName + "] не найдено");
				}
				return num;
			});
		}

		/// <summary>
		/// Return name of property by id
		/// </summary>       
		void ILanguageExtender.GetPropName(int propNum, int propAlias, [MarshalAs(UnmanagedType.BStr)] ref string propName)
		{
			propName = this._loggedRun(() =>
			{
				if ((propNum < 0) || (propNum >= _exposeProperties.Count))
				{
					throw new Exception($"Cвойство [{propNum}] не существует");
				}
				if ((propAlias < 0) || (propAlias > 1)) // alias shuld be 0 - name or 1 - russian synonym
				{
					propAlias = 0;
				}
				var prop = _exposeProperties[propNum];
				return (propAlias == 0) ? prop.Info.Name : prop.Alias;
			});
		}

		/// <summary>
		/// Get value of property, if CanRead returns true.
		/// </summary>        
		void ILanguageExtender.GetPropVal(int propNum, ref object propVal)
		{
			propVal = this._loggedRun(() => 
			{
				// There is no bounds check here: a bad propNum throws ArgumentOutOfRangeException,
				// which is logged and rethrown. A property without a getter throws from GetValue.
				return _exposeProperties[propNum].Info.GetValue(this, null);
			});
		}

		/// <summary>
        /// Set value of property, if CanWrite returns true.
        /// </summary>        
		void ILanguageExtender.SetPropVal(int propNum, ref object propVal)
		{
			// Lambdas cannot capture ref parameters, so the value is copied first.
			var value = propVal;
			this._loggedRun(() => { _exposeProperties[propNum].Info.SetValue(this, value, null); });
		}

		/// <summary>
		/// Check, if Getter is supplied for property. If the property does not support Getter, return False
		/// </summary>        
		void ILanguageExtender.IsPropReadable(int propNum, ref bool propRead)
		{
			propRead = this._loggedRun(() => _exposeProperties[propNum].Info.CanRead);
		}

		/// <summary>
		/// Check, if Setter is supplied for property. If the property does not support Setter, return False
		/// </summary>        
		void ILanguageExtender.IsPropWritable(int propNum, ref bool propWrite)
		{
			propWrite = this._loggedRun(() => _exposeProperties[propNum].Info.CanWrite);
		}

        /// <summary>
        /// Return count of exposeated methods. This method calls by 1c before call any other method with methods
        /// </summary>
		void ILanguageExtender.GetNMethods(ref int pMethods)
		{
			pMethods = this._loggedRun(() => _exposeMethods.Count);
		}

		/// <summary>
		/// Return method id by 1c-method name. This method calls by 1c, before call of CallAsProc, or CallAsFunc
		/// </summary>
		void ILanguageExtender.FindMethod([MarshalAs(UnmanagedType.BStr)] string methodName, ref int methodNum)
		{
			methodNum = this._loggedRun(() =>
			{
				// _tracer is used without a null check, so this must run only between Init and the
				// last Done.
				_tracer.WriteLine("\t->methodName:" + methodName);
				int num = _exposeMethods.FindIndex(e => e.Alias == methodName || e.Info.Name == methodName);
				if (num < 0)
				{
					throw new Exception("Метод [" + methodName + "] не найден");
				}
				_tracer.WriteLine($"\t<-methodNum:{num}");
				return num;
			});
		}

		/// <summary>
		/// Return name of method by id
		/// </summary>       
		void ILanguageExtender.GetMethodName(int methodNum, int methodAlias, [MarshalAs(UnmanagedType.BStr)] ref string methodName)
		{
			methodName = this._loggedRun(() =>
			{
				_tracer.WriteLine($"\t->methodNum:{methodNum} methodAlias:{methodAlias}");
				if ((methodNum < 0) || (methodNum >= _exposeMethods.Count))
				{
					throw new Exception($"Method [{methodNum}] не существует");
				}
				if ((methodAlias < 0) || (methodAlias > 1)) // alias shuld be 0 - name or 1 - russian synonym
				{
					methodAlias = 0;
				}
				var method = _exposeMethods[methodNum];
				var name = (methodAlias == 0) ? method.Info.Name : method.Alias;
				_tracer.WriteLine("\t<-methodName:" + name);
				return name;
			});
		}

		/// <summary>
        /// Return method params count
        /// </summary>
		void ILanguageExtender.GetNParams(int methodNum, ref int pParams)
		{
			pParams = this._loggedRun(() =>
			{
				// Counts every parameter, out and ref included.
				int count = _exposeMethods[methodNum].Info.GetParameters().Length;
				_tracer.WriteLine($"\t->methodNum:{methodNum}<-pParams:{count}");
				return count;
			});
		}

		/// <summary>
        /// Return default value of method parameter
        /// </summary>
		void ILanguageExtender.GetParamDefValue(int methodNum, int paramNum, ref object paramDefValue)
		{
			// This line is written before the logged run, so it precedes the caller line in the
			// log.
			_tracer.WriteLine("GetParamDefValue");
			paramDefValue = this._loggedRun(() =>
			{
				// Runtime reflection gives DBNull.Value for a parameter without a default;
				// paramNum must be in range or this throws.
				var defVal = _exposeMethods[methodNum].Info.GetParameters()[paramNum].DefaultValue;
				_tracer.WriteLine($"\t->methodNum:{methodNum}, paramNum:{paramNum}<-paramDefValue: {defVal}");
				return defVal;
			});
		}

		/// <summary>
        /// Returns false, if method returns No data
        /// </summary>
		void ILanguageExtender.HasRetVal(int methodNum, ref bool retValue)
		{
			retValue = this._loggedRun(() =>
			{
				// Any non-void return type counts as having a value.
				return _exposeMethods[methodNum].Info.ReturnType != typeof(void);
			});
		}

		/// <summary>
		/// Call method-function. Argument list is supplied in params list (safearray)
		/// </summary>
		void ILanguageExtender.CallAsFunc(int methodNum, ref object retValue, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref object[] pParams)
		{
			// Only the reference is copied, because lambdas cannot capture ref parameters. Invoke
			// writes ref and out results back into this same array, which the out trace reads and
			// which returns to the caller.
			var values = pParams;
			retValue = this._loggedRun(() =>
			{
				var method = _exposeMethods[methodNum].Info;
				_tracer.WriteLine($"============ ->methodNum:{methodNum} ({method.Name})");
				TraceParams(method, values, false);
				// Exceptions from the exposed method arrive wrapped in TargetInvocationException;
				// a wrong argument count throws TargetParameterCountException.
				object ret = method.Invoke(this, values);
				TraceParams(method, values, true);
				_tracer.Write($"\t=== [{ret}] "); 
				_tracer.WriteLine(new string('=', 20));
				return ret;
			});
		}
		/// <summary>
		/// vals must hold at least one entry per parameter.
		/// </summary>
		private static void TraceParams(MethodInfo mi, object[] vals, bool isOut)
		{
			if (vals == null) return;
			
			if (isOut) _tracer.WriteLine("\t--- out " + new string('-', 20));
			else _tracer.WriteLine("\t--- in  " + new string('-', 20));
			var pos = mi.GetParameters();
			for (int i = 0; i < pos.Length; i++)
			{
				var par = pos[i];
				// & binds tighter than ^, so an entry prints when "out and not in" equals isOut.
				// For (int a, out int b) the in pass shows a and the out pass shows b; ref
				// parameters appear only in the in pass.
				if (!(par.IsOut & !par.IsIn ^ isOut))
				{
					var val = vals[i];
					string type = val == null ? "???" : val.GetType().ToString();
					string sval = val == null ? "<null>" : val.ToString();
					_tracer.Write('\t');
					_tracer.WriteLine("type=" + type + " val=" + sval);
				}
			}
		}

		/// <summary>
		/// Call method-procedure. Argument list is supplied in params list (safearray)
		/// </summary>
		void ILanguageExtender.CallAsProc(int methodNum, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref object[] pParams)
		{
			var values = pParams;
			// Returning the result binds this to the Func overload, so skipFrames 1 still names
			// CallAsProc; the result itself is discarded.
			this._loggedRun(() => { return _exposeMethods[methodNum].Info.Invoke(this, values); });
		}
	}
}

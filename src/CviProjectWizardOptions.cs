namespace NationalInstruments.Cvi.VS2008
{
	/// <summary> Data structure for easier input. </summary>
	internal class CviProjectWizardOptions
	{
		private const string TargetFormat     = "Target: {0}\r\n";
		private const string RuntimeFormat    = "Runtime: {0}\r\n";
		private const string CodeGenFormat    = "Code generation: {0}\r\n";

		/// <summary> Constructs wizard obj and sets default options. </summary>
		public CviProjectWizardOptions ()
		{
			// Target is set through its property while the runtime still holds its default value;
			// Runtime is then set to Full afterwards, giving Exe with Full.
			Target  = TargetOption.Exe;
			Runtime = RtSupportOption.Full;
			Code    = CodeGenOption.CppFile;
		}

		/// <summary> Gets/sets the output target option. </summary>
		public TargetOption Target
		{
			get
			{
				return _target;
			}

			set
			{
				// logic for setting runtime if library is involved
				if (_target == TargetOption.Lib && value != TargetOption.Lib)
				{
					// library -> not library, set default to full rt
					_runtime = RtSupportOption.Full;
				}

				// assign target
				_target = value;

				// logic for runtime lib target requirements
				if (_target == TargetOption.Lib)
				{
					// set the runtime to none
					_runtime = RtSupportOption.None;
				}
				else if (_target == TargetOption.Exe && _runtime == RtSupportOption.LvRt)
				{
					// revert lvrt to full if exe (analysis could be better)
					_runtime = RtSupportOption.Full;
				}
			}
		}

		/// <summary> Gets/sets the runtime support option. </summary>
		public RtSupportOption Runtime
		{
			get
			{
				return _runtime;
			}

			set
			{
				_runtime = value;
			}
		}

		/// <summary> Gets/sets the code generation option. </summary>
		public CodeGenOption Code
		{
			get
			{
				return _code;
			}

			set
			{
				_code = value;
			}
		}

		private TargetOption _target;
		private RtSupportOption _runtime;
		private CodeGenOption _code;
	}
}

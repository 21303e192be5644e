/*
 * Wraps the objects of a COM automation server for use from .NET by late binding. AutoServer
 * either creates the server object from a ProgID with Type.GetTypeFromProgID and
 * Activator.CreateInstance, or wraps an instance that an earlier call returned. Implemented
 * members forward to the COM object by name through Type.InvokeMember and cast the result. Methods
 * that return other server objects wrap the raw result in the matching wrapper through its
 * instance constructor. This lets a caller navigate from pfcAMApplication to cases, patients,
 * folders, sets and linked objects. Dispose closes the server, and pfcCCObject adds a Close call
 * before that.
 */
using System;
using System.Reflection;
namespace sytevel.Core.bl.Interop.TZalravia
{
	/// <summary>
	/// Base of every wrapper in this namespace. It keeps the COM type and instance as a pair that
	/// the subclasses reach through the protected Type and Instance properties.
	/// </summary>
	public class AutoServer : IDisposable
	{
		/// <summary>
		/// The type that every InvokeMember call dispatches on. It comes either from the ProgID or
		/// from the wrapped instance.
		/// </summary>
		private Type _Type;
		/// <summary>
		/// The live COM object that receives every forwarded call.
		/// </summary>
		private object _Instance;

		/// <summary>
		/// Leaves Type and Instance null, so any forwarded member call on such a wrapper throws
		/// NullReferenceException when it touches Type.
		/// </summary>
		public AutoServer()
		{
			this._Type		= null;
			this._Instance	= null;
		}


		public AutoServer(string progID)
		{
			try
			{
                // Only the exact empty string is rejected here. A null progID reaches
                // GetTypeFromProgID, which throws ArgumentNullException.
                if (progID == string.Empty)
                {
                    throw new Exception("Die ProgID ist leer.");
                }
				// GetTypeFromProgID returns null when the ProgID is not registered, which the next
				// check turns into an exception.
				this._Type = Type.GetTypeFromProgID(progID);
				if (this._Type == null)
				{
					throw new Exception(string.Format("Der Typ für die ProgID {0} kann nicht ermittelt werden.", progID));
				}
				// Creating the instance starts or connects to the COM server. This wrapper then
				// holds the object until Dispose.
				this._Instance = Activator.CreateInstance(this._Type);
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}


		/// <summary>
		/// Used to wrap objects handed back by calls such as GetCase or GetLink, so no new server
		/// object is created. For a COM object, GetType yields the generic COM wrapper type, and
		/// InvokeMember on it dispatches by member name at run time.
		/// </summary>
		public AutoServer(object instance)
		{
			try
			{
				if (instance == null)
				{
					throw new Exception("Die COM Objekt Instanz ist 'null'.");
				}
				this._Type = instance.GetType();
				if (this._Type == null)
				{
					throw new Exception("Der Typ des COM Objekts kann nicht ermittelt werden.");
				}
				this._Instance = instance;
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}


		#region --- Properties
		public object Owner
		{
			get
			{
				// GetProperty with no arguments reads the property named "Owner" and returns the
				// raw object unwrapped.
				return this.Type.InvokeMember("Owner", BindingFlags.GetProperty, null, this.Instance, null);
			}
		}




				#endregion

		#region --- Functions
		
		public object _serverDestroy()
		{
			// These four members return whatever the server returns, without a cast, so callers
			// must check the type themselves.
			return this.Type.InvokeMember("_serverDestroy", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public object CloseServer()
		{
			return this.Type.InvokeMember("CloseServer", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public object HelpAbout()
		{
			return this.Type.InvokeMember("HelpAbout", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public object OnServerCreate()
		{
			return this.Type.InvokeMember("OnServerCreate", BindingFlags.InvokeMethod, null, this.Instance, null);
		}


				#endregion

		/// <summary>
		/// Virtual so that pfcCCObject can close its object before this runs. With a null Instance,
		/// for example after the parameterless constructor, the CloseServer call fails.
		/// </summary>
		public virtual void Dispose()
		{
			this.CloseServer();
		}

		/// <summary>
		/// These are the only access paths to the COM pair for subclasses. Each forwarded call goes
		/// through Type.InvokeMember with Instance as the target.
		/// </summary>
		protected Type	 Type	{ get => this._Type; }
		protected object Instance	{ get => this._Instance; }
	}


	/// <summary>
	/// Entry point into the server's object tree. Its parameterless constructor creates the
	/// application object from PROG_ID, and its Get methods wrap the returned objects in typed
	/// wrappers.
	/// </summary>
	public class pfcAMApplication : pfcCCAutoServer
	{
		private const string PROG_ID = "TZalravia.Application.1";

		public pfcAMApplication() : base(PROG_ID)
		{
		}


		public pfcAMApplication(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

		#region --- Functions
		
		public string Hello()
		{
			// The direct cast throws InvalidCastException if the server returns a value that is
			// not a string; a null return stays null.
			return (string)this.Type.InvokeMember("Hello", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public string GetRegisterNo()
		{
			return (string)this.Type.InvokeMember("GetRegisterNo", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public void SetYCExecutiveMode(bool mode)
		{
			// Arguments travel in an object array in parameter order, so the bool is boxed and
			// passed as the one argument.
			this.Type.InvokeMember("SetYCExecutiveMode", BindingFlags.InvokeMethod, null, this.Instance, new object[] { mode });
		}
		
		public bool DocumentImport(string importFiles)
		{
			return (bool)this.Type.InvokeMember("DocumentImport", BindingFlags.InvokeMethod, null, this.Instance, new object[] { importFiles });
		}
		
		public bool Dump()
		{
			return (bool)this.Type.InvokeMember("Dump", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool CloseAllMDIChildren()
		{
			return (bool)this.Type.InvokeMember("CloseAllMDIChildren", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool OpenRegiezentrum()
		{
			return (bool)this.Type.InvokeMember("OpenRegiezentrum", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public pfcICInvoiceCase GetCase()
		{
			pfcICInvoiceCase returnValue = null;
			try
			{
				// The raw result goes to the instance constructor. If the server returns null,
				// that constructor throws its null-instance exception instead of this method
				// returning null.
				returnValue = new pfcICInvoiceCase(this.Type.InvokeMember("GetCase", BindingFlags.InvokeMethod, null, this.Instance, null));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}
		
		public pfcICPreferences GetICPreferences()
		{
			pfcICPreferences returnValue = null;
			try
			{
				returnValue = new pfcICPreferences(this.Type.InvokeMember("GetICPreferences", BindingFlags.InvokeMethod, null, this.Instance, null));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}
		
		public pfcINPrototype GetPrototype()
		{
			pfcINPrototype returnValue = null;
			try
			{
				returnValue = new pfcINPrototype(this.Type.InvokeMember("GetPrototype", BindingFlags.InvokeMethod, null, this.Instance, null));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}
		
		public pfcDIPatientObject GetPatientObject()
		{
			pfcDIPatientObject returnValue = null;
			try
			{
				returnValue = new pfcDIPatientObject(this.Type.InvokeMember("GetPatientObject", BindingFlags.InvokeMethod, null, this.Instance, null));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}
		
		public pfcDIObject GetDIObject()
		{
			pfcDIObject returnValue = null;
			try
			{
				returnValue = new pfcDIObject(this.Type.InvokeMember("GetDIObject", BindingFlags.InvokeMethod, null, this.Instance, null));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}
		
		public pfcDIDeliveryInstitution GetDeliveryInstitution()
		{
			pfcDIDeliveryInstitution returnValue = null;
			try
			{
				returnValue = new pfcDIDeliveryInstitution(this.Type.InvokeMember("GetDeliveryInstitution", BindingFlags.InvokeMethod, null, this.Instance, null));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}





		public bool EnterCriticalSection()
		{
			throw new NotImplementedException("Funktion EnterCriticalSection ist nicht implementiert.");
		}
		
		public pfcDICompany GetCompany()
		{
			throw new NotImplementedException("Funktion GetCompany ist nicht implementiert.");
		}
		
		public pfcPRKiosk GetKiosk()
		{
			throw new NotImplementedException("Funktion GetKiosk ist nicht implementiert.");
		}
		
		public uint GetLicenceLevel(Object module)
		{
			throw new NotImplementedException("Funktion GetLicenceLevel ist nicht implementiert.");
		}
		
		public string GetOXMLMessage(string uoidEntrypoint, string rootSystem, uint setRecursion, uint linkRecursions)
		{
			throw new NotImplementedException("Funktion GetOXMLMessage ist nicht implementiert.");
		}
		
		public void GetPatient()
		{
			throw new NotImplementedException("Funktion GetPatient ist nicht implementiert.");
		}
		
		public pfcRLReportCenter GetReportCenter()
		{
			throw new NotImplementedException("Funktion GetReportCenter ist nicht implementiert.");
		}
		
		public void GetWindowsPrinterName()
		{
			throw new NotImplementedException("Funktion GetWindowsPrinterName ist nicht implementiert.");
		}
		
		public void HelpContent()
		{
			throw new NotImplementedException("Funktion HelpContent ist nicht implementiert.");
		}
		
		public void ImportInsuranceStructure()
		{
			throw new NotImplementedException("Funktion ImportInsuranceStructure ist nicht implementiert.");
		}
		
		public void Kill()
		{
			throw new NotImplementedException("Funktion Kill ist nicht implementiert.");
		}
		
		public void LeaveCriticalSection()
		{
			throw new NotImplementedException("Funktion LeaveCriticalSection ist nicht implementiert.");
		}
		
		public void Login()
		{
			throw new NotImplementedException("Funktion Login ist nicht implementiert.");
		}
		
		public void Logout()
		{
			throw new NotImplementedException("Funktion Logout ist nicht implementiert.");
		}
		
		public void PutOXMLMessage()
		{
			throw new NotImplementedException("Funktion PutOXMLMessage ist nicht implementiert.");
		}
		
		/// <summary>
		/// Unlike the other forwarders, this one catches any exception and returns false. A false
		/// result therefore means either that the server answered false or that the call failed.
		/// </summary>
		public bool Quit()
		{
            bool returnValue = false;

			try
			{
				returnValue = (bool)this.Type.InvokeMember("Quit", BindingFlags.InvokeMethod, null, this.Instance, null);
			}
			catch (Exception)
			{
                returnValue = false;
			}
			return returnValue;
		}
		
		public void RebuildCubes()
		{
			throw new NotImplementedException("Funktion RebuildCubes ist nicht implementiert.");
		}
		
		public void RunSQLScript()
		{
			throw new NotImplementedException("Funktion RunSQLScript ist nicht implementiert.");
		}

        /// <summary>
        /// This forwards to a member named "_CloseServer", which is a different name from the
        /// CloseServer that Dispose calls in the base class.
        /// </summary>
        public object _CloseServer()
        {
            return this.Type.InvokeMember("_CloseServer", BindingFlags.InvokeMethod, null, this.Instance, null);
        }
        #endregion
    }


    /// <summary>
    /// Adds the ClassName and ErrInfo properties shared by all specific wrappers. Its constructors
    /// simply choose the ProgID route, the instance route, or neither.
    /// </summary>
    public class pfcCCAutoServer : AutoServer
	{
		public pfcCCAutoServer()
		{
		}

		public pfcCCAutoServer(string progID) : base(progID)
		{
		}

		public pfcCCAutoServer(object instance) : base(instance)
		{
		}




		#region --- Properties
		public string ClassName
		{
			get
			{
				// Read on demand from the server on each access; nothing is cached in the wrapper.
				return (string)this.Type.InvokeMember("ClassName", BindingFlags.GetProperty, null, this.Instance, null);
			}
		}
		
		public string ErrInfo
		{
			get
			{
				return (string)this.Type.InvokeMember("ErrInfo", BindingFlags.GetProperty, null, this.Instance, null);
			}
		}


				#endregion

	}


    /// <summary>
    /// Wrapper for a single record-like server object. Values are read and written by attribute
    /// name, and links and sets to other objects are wrapped again as pfcCCObject or pfcCCSet.
    /// </summary>
    public class pfcCCObject : pfcCCAutoServer
	{
		private const string PROG_ID = "TZalravia.CCObject.1";

		/// <summary>
		/// Passes no ProgID, so Type and Instance stay null. Subclasses that need a created object
		/// use the string constructor instead.
		/// </summary>
		public pfcCCObject():base()
		{
		}

		public pfcCCObject(string progID):base(progID)
		{
		}

		public pfcCCObject(object instance):base(instance)
		{
		}




		#region --- Properties
		public string ErrorMessage
		{
			get
			{
				return (string)this.Type.InvokeMember("ErrorMessage", BindingFlags.GetProperty, null, this.Instance, null);
			}
		}


				#endregion

		#region --- Functions

		public bool AddLogEntry(string text)
		{
			return (bool)this.Type.InvokeMember("AddLogEntry", BindingFlags.InvokeMethod, null, this.Instance, new object[] { text });
		}
		
		public bool Close()
		{
			return (bool)this.Type.InvokeMember("Close", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool Disconnect()
		{
			return (bool)this.Type.InvokeMember("Disconnect", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public double GetCurrencyValue(string attrib)
		{
			return (double)this.Type.InvokeMember("GetCurrencyValue", BindingFlags.InvokeMethod, null, this.Instance, new object[] { attrib });
		}
		
		public double GetFloat(string attrib)
		{
			return (double)this.Type.InvokeMember("GetFloat", BindingFlags.InvokeMethod, null, this.Instance, new object[] { attrib });
		}
		
		/// <summary>
		/// Each call returns a new wrapper around the linked object. Disposing that wrapper closes
		/// the linked object, not this one.
		/// </summary>
		public pfcCCObject GetLink(string attrib)
		{
			pfcCCObject returnValue = null;
			try
			{
				returnValue = new pfcCCObject(this.Type.InvokeMember("GetLink", BindingFlags.InvokeMethod, null, this.Instance, new object[] { attrib }));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}
		
		public pfcCCSet GetSet(string attrib)
		{
			pfcCCSet returnValue = null;
			try
			{
				// The returned set is wrapped in pfcCCSet, so its navigation members work on the
				// set object the server returned.
				returnValue = new pfcCCSet(this.Type.InvokeMember("GetSet", BindingFlags.InvokeMethod, null, this.Instance, new object[] { attrib }));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}
		
		public string GetString(string attrib)
		{
            // The string is trimmed only when it is neither null nor empty, so null and "" come
            // back unchanged. For example, "  Berlin " becomes "Berlin".
            string returnValue = (string)this.Type.InvokeMember("GetString", BindingFlags.InvokeMethod, null, this.Instance, new object[] { attrib });

            if (!string.IsNullOrEmpty( returnValue ))
            {
                returnValue = returnValue.Trim();
            }

			return returnValue;
		}
		
		public object GetValue(string attrib)
		{
			// Untyped read that passes the server value on as it is, for attributes that none of
			// the typed getters fit.
			return this.Type.InvokeMember("GetValue", BindingFlags.InvokeMethod, null, this.Instance, new object[] { attrib });
		}
		
		public string GetValueSetCaption(string attrib)
		{
			return (string)this.Type.InvokeMember("GetValueSetCaption", BindingFlags.InvokeMethod, null, this.Instance, new object[] { attrib });
		}
		
		public bool IsEmpty()
		{
			return (bool)this.Type.InvokeMember("IsEmpty", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool PutValue(string attrib, object value)
		{
			// The attribute name goes first and the value second in the argument array, matching
			// the order the server call expects here.
			return (bool)this.Type.InvokeMember("PutValue", BindingFlags.InvokeMethod, null, this.Instance, new object[] { attrib, value });
		}
		
		public bool Save()
		{
			return (bool)this.Type.InvokeMember("Save", BindingFlags.InvokeMethod, null, this.Instance, null);
		}


				#endregion

        /// <summary>
        /// Close runs first and then base.Dispose calls CloseServer, so disposing makes two server
        /// calls. If Close throws, CloseServer is not reached.
        /// </summary>
        public override void Dispose()
        {
            this.Close();
            base.Dispose();
        }
    }


    /// <summary>
    /// Wraps a set object, usually obtained through pfcCCObject.GetSet. The position members GoTop,
    /// GoBottom and Skip, and the EOF property, each forward one call to the server.
    /// </summary>
    public class pfcCCSet : pfcCCAutoServer
	{
		private const string PROG_ID = "TZalravia.CCSet.1";

		public pfcCCSet() : base(PROG_ID)
		{
		}
		

		public pfcCCSet(object instance) : base(instance)
		{
		}




		#region --- Properties
		public string ErrorMessage
		{
			get
			{
				return (string)this.Type.InvokeMember("ErrorMessage", BindingFlags.GetProperty, null, this.Instance, null);
			}
		}
		
		public bool EOF
		{
			get
			{
				return (bool)this.Type.InvokeMember("EOF", BindingFlags.GetProperty, null, this.Instance, null);
			}
		}


				#endregion

				#region --- Functions
		
		public pfcCCObject CreateInstance()
		{
			pfcCCObject returnValue = null;
			try
			{
				// Wraps the object that the set returns in a plain pfcCCObject for attribute
				// access.
				returnValue = new pfcCCObject(this.Type.InvokeMember("CreateInstance", BindingFlags.InvokeMethod, null, this.Instance, null));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}
		
		public bool GoBottom()
		{
			return (bool)this.Type.InvokeMember("GoBottom", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool GoTop()
		{
			return (bool)this.Type.InvokeMember("GoTop", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool IsEmpty()
		{
			return (bool)this.Type.InvokeMember("IsEmpty", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool Skip(int steps)
		{
			// The step count is boxed as an int and passed as the only argument.
			return (bool)this.Type.InvokeMember("Skip", BindingFlags.InvokeMethod, null, this.Instance, new object[] { steps });
		}
        #endregion
    }


    /// <summary>
    /// Has only constructors, so it offers just ClassName, ErrInfo and the inherited Dispose
    /// behaviour.
    /// </summary>
    public class pfcDBLocation : pfcCCAutoServer
	{
		private const string PROG_ID = "TZalravia.AMLocation.1";

		public pfcDBLocation():base(PROG_ID)
		{
		}


		public pfcDBLocation(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

				#region --- Functions
				#endregion
	}


	public class pfcDICompany : pfcCCAutoServer
	{
		private const string PROG_ID = "TZalravia.DICompany.1";

		public pfcDICompany():base(PROG_ID)
		{
		}


		public pfcDICompany(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

				#region --- Functions
				#endregion
	}


	/// <summary>
	/// Several subclasses reuse the generic ProgID "TZalravia.CCObject.1", so their parameterless
	/// constructors create a generic object, not a specialised one.
	/// </summary>
	public class pfcDIDeliveryInstitution : pfcCCObject
	{
		private const string PROG_ID = "TZalravia.CCObject.1";

		public pfcDIDeliveryInstitution():base(PROG_ID)
		{
		}


		public pfcDIDeliveryInstitution(object instance) : base(instance)
		{
		}




		#region --- Properties
		/// <summary>
		/// This getter and the address getters below each read one server property and trim it the
		/// same way GetString does, leaving null and empty values as they are.
		/// </summary>
		public string InstitutionNo
		{
			get
			{
                string returnValue = (string)this.Type.InvokeMember("InstitutionNo", BindingFlags.GetProperty, null, this.Instance, null);
                if (!string.IsNullOrEmpty( returnValue ))
                {
                    returnValue = returnValue.Trim();
                }
                return returnValue;
			}
		}

		public string Name1
		{
			get
			{
                string returnValue = (string)this.Type.InvokeMember("Name1", BindingFlags.GetProperty, null, this.Instance, null);
                if (!string.IsNullOrEmpty( returnValue ))
                {
                    returnValue = returnValue.Trim();
                }
                return returnValue;
			}
		}

		public string Name2
		{
			get
			{
                string returnValue = (string)this.Type.InvokeMember("Name2", BindingFlags.GetProperty, null, this.Instance, null);
                if (!string.IsNullOrEmpty( returnValue ))
                {
                    returnValue = returnValue.Trim();
                }
                return returnValue;
			}
		}

		public string Name3
		{
			get
			{
                string returnValue = (string)this.Type.InvokeMember("Name3", BindingFlags.GetProperty, null, this.Instance, null);
                if (!string.IsNullOrEmpty( returnValue ))
                {
                    returnValue = returnValue.Trim();
                }
                return returnValue;
			}
		}

		public string Name4
		{
			get
			{
                string returnValue = (string)this.Type.InvokeMember("Name4", BindingFlags.GetProperty, null, this.Instance, null);
                if (!string.IsNullOrEmpty( returnValue ))
                {
                    returnValue = returnValue.Trim();
                }
                return returnValue;
			}
		}

		public string Street
		{
			get
			{
                string returnValue = (string)this.Type.InvokeMember("Street", BindingFlags.GetProperty, null, this.Instance, null);
                if (!string.IsNullOrEmpty( returnValue ))
                {
                    returnValue = returnValue.Trim();
                }
                return returnValue;
			}
		}

		public string Zip
		{
			get
			{
                string returnValue = (string)this.Type.InvokeMember("Zip", BindingFlags.GetProperty, null, this.Instance, null);
                if (!string.IsNullOrEmpty( returnValue ))
                {
                    returnValue = returnValue.Trim();
                }
                return returnValue;
			}
		}

		public string City
		{
			get
			{
                string returnValue = (string)this.Type.InvokeMember("City", BindingFlags.GetProperty, null, this.Instance, null);
                if (!string.IsNullOrEmpty( returnValue ))
                {
                    returnValue = returnValue.Trim();
                }
                return returnValue;
			}
		}


		#endregion

				#region --- Functions
		
		public bool Open(string institutionNo)
		{
			// Returns the server's bool result for opening the institution with the given number.
			return (bool)this.Type.InvokeMember("Open", BindingFlags.InvokeMethod, null, this.Instance, new object[] { institutionNo });
		}
				#endregion
	}


	public class pfcDIObject : pfcCCObject
	{
		private const string PROG_ID = "TZalravia.CCObject.1";

		public pfcDIObject():base(PROG_ID)
		{
		}


		public pfcDIObject(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

		#region --- Functions
		
		public bool Open(string uoid)
		{
			return (bool)this.Type.InvokeMember("Open", BindingFlags.InvokeMethod, null, this.Instance, new object[] { uoid });
		}
		
		public bool ShowEdit(string editDialogSym, int parentWindowHandle)
		{
			// The parent window handle is passed as an int, together with the dialog symbol, in
			// that order.
			return (bool)this.Type.InvokeMember("ShowEdit", BindingFlags.InvokeMethod, null, this.Instance, new object[] { editDialogSym, parentWindowHandle });
		}
		#endregion
	}


	public class pfcDIPatient : pfcCCAutoServer
	{
		private const string PROG_ID = "TZalravia.DIPatient.1";

		/// <summary>
		/// Unlike pfcDIPatientObject, this class derives directly from pfcCCAutoServer and has only
		/// constructors.
		/// </summary>
		public pfcDIPatient():base(PROG_ID)
		{
		}


		public pfcDIPatient(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

				#region --- Functions
				#endregion
	}


	public class pfcDIPatientObject : pfcCCObject
	{
		private const string PROG_ID = "TZalravia.CCObject.1";

		public pfcDIPatientObject():base(PROG_ID)
		{
		}


		public pfcDIPatientObject(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

		#region --- Functions
		
		public bool Open(string userKey)
		{
			return (bool)this.Type.InvokeMember("Open", BindingFlags.InvokeMethod, null, this.Instance, new object[] { userKey });
		}
		
		public pfcPFFolder GetFileFolder()
		{
			pfcPFFolder returnValue = null;

			try
			{
				// The folder is wrapped in pfcPFFolder, whose AddFileEntry then works on the
				// folder the server returned.
				returnValue = new pfcPFFolder(this.Type.InvokeMember("GetFileFolder", BindingFlags.InvokeMethod, null, this.Instance, null));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}


				#endregion
	}


	/// <summary>
	/// Invoice case wrapper, reached through pfcAMApplication.GetCase or created from its own
	/// ProgID. It can be opened either by record number or by user key.
	/// </summary>
	public class pfcICInvoiceCase : pfcCCObject
	{
		private const string PROG_ID = "TZalravia.ICInvoiceCase.1";

		public pfcICInvoiceCase():base(PROG_ID)
		{
		}


		public pfcICInvoiceCase(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

		#region --- Functions
		
		public bool GenerateScanCode()
		{
			return (bool)this.Type.InvokeMember("GenerateScanCode", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public pfcCCObject GetCompanyPreferences()
		{
			pfcCCObject returnValue = null;
			try
			{
				// The preferences come back as a plain pfcCCObject, so they are read by attribute
				// name and not through a typed wrapper.
				returnValue = new pfcCCObject(this.Type.InvokeMember("GetCompanyPreferences", BindingFlags.InvokeMethod, null, this.Instance, null));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return returnValue;
		}
		
		public bool Open(string recordNo)
		{
			return (bool)this.Type.InvokeMember("Open", BindingFlags.InvokeMethod, null, this.Instance, new object[] { recordNo });
		}
		
		public bool OpenWithUserkey(string Userkey)
		{
			return (bool)this.Type.InvokeMember("OpenWithUserkey", BindingFlags.InvokeMethod, null, this.Instance, new object[] { Userkey });
		}
		
		public bool Propagate(int steps)
		{
			return (bool)this.Type.InvokeMember("Propagate", BindingFlags.InvokeMethod, null, this.Instance, new object[] { steps });
		}
		
		public bool CheckHMK()
		{
			return (bool)this.Type.InvokeMember("CheckHMK", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool Calculate()
		{
			return (bool)this.Type.InvokeMember("Calculate", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool ShowWithHandle(int parentWindowHandle)
		{
			// The int handle is forwarded as given, and the server's bool result is returned.
			return (bool)this.Type.InvokeMember("ShowWithHandle", BindingFlags.InvokeMethod, null, this.Instance, new object[] { parentWindowHandle });
		}
		
		public bool Show()
		{
			return (bool)this.Type.InvokeMember("Show", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool ShowSearchDialog(string printExportFileName)
		{
			return (bool)this.Type.InvokeMember("ShowSearchDialog", BindingFlags.InvokeMethod, null, this.Instance, new object[] { printExportFileName });
		}
		
		public bool IsVisible()
		{
			return (bool)this.Type.InvokeMember("IsVisible", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool AddDiagnosisToHistoryEntry(string diagnosis)
		{
			return (bool)this.Type.InvokeMember("AddDiagnosisToHistoryEntry", BindingFlags.InvokeMethod, null, this.Instance, new object[] { diagnosis });
		}
		#endregion
	}


	public class pfcICPreferences : pfcCCObject
	{
		private const string PROG_ID = "TZalravia.ICPreferences.1";

		public pfcICPreferences():base(PROG_ID)
		{
		}


		public pfcICPreferences(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

		#region --- Functions
		
		public bool Open()
		{
			// Takes no key, unlike the other Open methods in this namespace.
			return (bool)this.Type.InvokeMember("Open", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		#endregion
	}


	public class pfcINPrototype : pfcCCObject
	{
		private const string PROG_ID = "TZalravia.INPrototype.1";

		public pfcINPrototype():base(PROG_ID)
		{
		}


		public pfcINPrototype(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

		#region --- Functions
		
		public bool Open(int invoiceNo)
		{
			return (bool)this.Type.InvokeMember("Open", BindingFlags.InvokeMethod, null, this.Instance, new object[] { invoiceNo });
		}
		
		public bool PrintCopy()
		{
			return (bool)this.Type.InvokeMember("PrintCopy", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool ResetPocket()
		{
			return (bool)this.Type.InvokeMember("ResetPocket", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool SetPreferences()
		{
			return (bool)this.Type.InvokeMember("SetPreferences", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool Propagate(int steps)
		{
			return (bool)this.Type.InvokeMember("Propagate", BindingFlags.InvokeMethod, null, this.Instance, new object[] { steps });
		}
		
		public bool ReCalculate()
		{
			return (bool)this.Type.InvokeMember("ReCalculate", BindingFlags.InvokeMethod, null, this.Instance, null);
		}
		
		public bool AddAccountEntry(string classSym, string kType, int userValueInCent, string text)
		{
			// Amounts are passed as whole cents in an int. For example, 12.50 is passed as 1250,
			// and int allows at most 2,147,483,647 cents.
			return (bool)this.Type.InvokeMember("AddAccountEntry", BindingFlags.InvokeMethod, null, this.Instance, new object[] { classSym, kType, userValueInCent, text });
		}
		
		public bool AddCaseAccountEntry(string classSym, string kType, int userValueInCent, string recordNo, string text)
		{
			// Same as AddAccountEntry, but with the record number inserted before the text in the
			// argument array.
			return (bool)this.Type.InvokeMember("AddCaseAccountEntry", BindingFlags.InvokeMethod, null, this.Instance, new object[] { classSym, kType, userValueInCent, recordNo, text });
		}

		
		#endregion
	}


	public class pfcPFFolder : pfcCCObject
	{
		private const string PROG_ID = "TZalravia.CCObject.1";

		public pfcPFFolder():base(PROG_ID)
		{
		}


		public pfcPFFolder(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

		#region --- Functions
		
		public bool AddFileEntry(string caption, string content)
		{
			// The caption and the content are passed in that order as two string arguments.
			return (bool)this.Type.InvokeMember("AddFileEntry", BindingFlags.InvokeMethod, null, this.Instance, new object[] { caption, content });
		}
				#endregion
	}


	public class pfcPRKiosk : pfcCCAutoServer
	{
		private const string PROG_ID = "TZalravia.PRKiosk.1";

		/// <summary>
		/// Creates its own object from PROG_ID. Like pfcRLReportCenter below, it exposes only the
		/// members it inherits.
		/// </summary>
		public pfcPRKiosk():base(PROG_ID)
		{
		}


		public pfcPRKiosk(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

				#region --- Functions
				#endregion
	}


	public class pfcRLReportCenter : pfcCCAutoServer
	{
		private const string PROG_ID = "TZalravia.RLReportCenter.1";

		public pfcRLReportCenter():base(PROG_ID)
		{
		}


		public pfcRLReportCenter(object instance) : base(instance)
		{
		}




		#region --- Properties
				#endregion

				#region --- Functions
				#endregion
	}
}

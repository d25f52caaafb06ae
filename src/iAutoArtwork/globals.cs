/*
 * Builds hardware-derived machine identifiers, asks a web service which purchase mode they map to,
 * and gates use of the application on that mode, a lock flag and a server-side use counter. The
 * identifiers are static but filled by the instance constructor, so a globals object must exist
 * before setPurchaseType runs, and setPurchaseType must run before authenticate or useCount read
 * the mode and lock flag. Server calls go through getWebResult, which builds the query string and
 * turns failures into "-1". Preferences live in the registry class, and each getter writes a
 * default the first time its value is missing.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;

using QuabeVex;

namespace iAutoArtwork
{
	public class globals
	{	//---------------------------------------------------------------
		//C# Code To Get Volume Serial Number For A Given Drive
		//---------------------------------------------------------------	
		[DllImport("kernel32.dll")]
		static extern long GetVolumeInformation(
			string PathName,
			StringBuilder VolumeNameBuffer,
			uint VolumeNameSize,
			ref uint VolumeSerialNumber,
			ref uint MaximumComponentLength,
			ref uint FileSystemFlags,
			StringBuilder FileSystemNameBuffer,
			uint FileSystemNameSize);
		//---------------------------------------------------------------

		private	static			string			baseURL = Environment.GetEnvironmentVariable("IAUTOARTWORK_BASEURL") ?? "https://www.quabevex.example/dbConn/{0}.aspx?";
		/// <summary>
		/// Four identifiers of decreasing detail; the constructor fills them, and setPurchaseType
		/// tries the second, third and fourth in that order.
		/// </summary>
		private	static			string			_machineIdentifier;
		private	static			string			_machineIdentifierII;
		private	static			string			_machineIdentifierIII;
		private	static			string			_machineIdentifierIV;
		private	static			DateTime		_expireDate;

		public	static		purchaseType	_purchaseType;
		public	enum		purchaseType
		{
			demo,
			full,
			full_oneYear,
			by_track
		}

		/// <summary>
		/// The drive letter is the first character of the system directory, so "C:\Windows" gives
		/// "C". Spaces in the parts become the digit 6 before joining. With machine name "PC1" and
		/// serial 1234, the first identifier is "PC1C1234".
		/// </summary>
		public globals(){

			string	driveLetter = Environment.SystemDirectory;
			try{
				driveLetter = driveLetter.Substring(0,1);
			}catch(Exception){
				//ignore
			}

			string volSerial = GetVolumeSerial(driveLetter);
				
			_machineIdentifierII = GetDiskSigniture().Replace(" ","6") +
				GetBiosSerial().Replace(" ","6") +
				volSerial.Replace(" ","6");

			_machineIdentifierIII =	GetBiosSerial().Replace(" ","6") +
				volSerial.Replace(" ","6");

			_machineIdentifierIV =	volSerial.Replace(" ","6");

			string machineName	= Environment.MachineName;
			_machineIdentifier = machineName + driveLetter + volSerial;
		}
			
		/// <summary>
		/// Appends ":\" to the letter before asking the volume API for the serial; if the call
		/// fails or throws, serNum stays 0 and "0" is returned, so the identifiers can still be
		/// built.
		/// </summary>
		public string GetVolumeSerial(string strDriveLetter)
		{
			uint serNum			= 0;
			uint maxCompLen		= 0;
			StringBuilder VoluemLabel = new StringBuilder(256); // Label
			uint VolFlags		= 0;
			StringBuilder FSName = new StringBuilder(256); // File System Name
			strDriveLetter		+= ":\\";
			try{
			long Ret = GetVolumeInformation(
				strDriveLetter,
				VoluemLabel,
				(uint)VoluemLabel.Capacity,
				ref serNum,
				ref maxCompLen,
				ref VolFlags,
				FSName,
				(uint)FSName.Capacity);
			}catch(Exception){
				//ignore
			}

			return Convert.ToString(serNum);
		}
		/// <summary>
		/// Takes only the first drive WMI returns; any exception, including a missing property,
		/// yields an empty string.
		/// </summary>
		public string GetDiskSigniture(){

			string returnString = string.Empty;

			try{
				ManagementClass MClass = new ManagementClass("Win32_DiskDrive");
				ManagementObjectCollection MOC = MClass.GetInstances();

				foreach(ManagementObject MO in MOC){
					returnString = MO["Signature"].ToString();
					break;
				}
			}catch(Exception){
				//ignore
			}
			return returnString;
		}
		/// <summary>
		/// Reads only the first BIOS instance and returns an empty string on any failure.
		/// </summary>
		public string GetBiosSerial(){

			string returnString = string.Empty;

			try{
				ManagementClass MClass = new ManagementClass("Win32_BIOS");
				ManagementObjectCollection MOC = MClass.GetInstances();

				foreach(ManagementObject MO in MOC){
					returnString += MO["SerialNumber"].ToString();
					break;
				}
			}
			catch(Exception){
				//ignore
			}
			return returnString;
		}

		/// <summary>
		/// Concatenates the product ID with CPU, OS, machine and WMI hardware values, hashes the
		/// ASCII bytes and Base64-encodes the hash block by block. ToBase64Transform consumes 3
		/// input bytes per block and emits 4, so the buffer holds 4 bytes for each of
		/// ceil(hashLength / 3) blocks. Each WMI query is optional, and a failure just leaves its
		/// values out.
		/// </summary>
		private static string GenerateInstallationID(string productID)
		{
			StringBuilder buffer = new StringBuilder(productID);

			RegistryKey cpu = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");

			//Append the CPU name
			buffer.Append(cpu.GetValue( "ProcessorNameString" ));

			//Append the CPU identifier
			buffer.Append(cpu.GetValue( "Identifier" ));


			RegistryKey os = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");

			//Append the Windows product ID
			buffer.Append(os.GetValue( "ProductId" ));


			//Append the OS version
			buffer.Append(Environment.OSVersion);


			//Append the machine name
			buffer.Append(Environment.MachineName);


			//Append the System Directory
			buffer.Append(Environment.SystemDirectory);
				
			#region New Gathering

			try{
				ManagementClass MClass = new ManagementClass("Win32_PhysicalMedia");
				ManagementObjectCollection MOC = MClass.GetInstances();

				foreach(ManagementObject MO in MOC){
					buffer.Append(MO["SerialNumber"]);
					break;
				}
			}
			catch(Exception){
				//ignore
			}
	
			try{
				ManagementClass MClass = new ManagementClass("Win32_BIOS");
				ManagementObjectCollection MOC = MClass.GetInstances();

				foreach(ManagementObject MO in MOC){
					buffer.Append(MO["SerialNumber"]);
					buffer.Append(MO["Name"]);
					break;
				}
			}
			catch(Exception){
				//ignore
			}
			
			try{
				ManagementClass MClass = new ManagementClass("Win32_DiskDrive");
				ManagementObjectCollection MOC = MClass.GetInstances();

				foreach(ManagementObject MO in MOC){
					buffer.Append(MO["Signature"]);
					buffer.Append(MO["Model"]);
					buffer.Append(MO["size"]);
					break;
				}
			}
			catch(Exception){
				//ignore
			}

			#endregion	//New Gathering

			byte[] data = Encoding.ASCII.GetBytes(buffer.ToString());
			HashAlgorithm sha = HashAlgorithm.Create();
			byte[] hash = sha.ComputeHash(data);
			ToBase64Transform base64Transform = new ToBase64Transform();
			int base64BlockCount = (int)Math.Ceiling((decimal)hash.Length / (decimal)base64Transform.InputBlockSize);
			byte[] base64 = new byte[base64BlockCount * base64Transform.OutputBlockSize];

			for (int i = 0; i < base64BlockCount; i++)
			{
				base64Transform.TransformBlock(hash, i * base64Transform.InputBlockSize, base64Transform.InputBlockSize, base64, i * base64Transform.OutputBlockSize);
			}

			return Encoding.ASCII.GetString(base64);
		}

		/// <summary>
		/// Builds the URL the same way as getWebResult but lets any request exception reach the
		/// caller.
		/// </summary>
		public static string getWebResultThrowError(string page,params string[] queryStrings){

			//
			//Build Base URL
			//
			string URI = string.Format(baseURL,page);

			for(int i=0;i<queryStrings.Length;i++){
				URI = URI + "j.t.a." + i + "=" + Uri.EscapeDataString(queryStrings[i] ?? string.Empty) + "&";
			}
			string returnResult = myWebRequest.getRequest(URI);
				
			return returnResult;
		}
		/// <summary>
		/// Formats the page name into the base URL and appends each argument as an escaped,
		/// index-numbered parameter followed by "&amp;", so arguments keep their positions; a null
		/// argument becomes empty. Any failure returns "-1", after an error dialog if that
		/// preference is on.
		/// </summary>
		public static string getWebResult(string page,params string[] queryStrings){
			//
			//Build Base URL
			//
			string URI;
			try{
				URI = string.Format(baseURL,page);

				for(int i=0;i<queryStrings.Length;i++){
					URI = URI + "j.t.a." + i + "=" + Uri.EscapeDataString(queryStrings[i] ?? string.Empty) + "&";
				}
				string returnResult = myWebRequest.getRequest(URI);

					return returnResult;
			}
			catch(Exception){
				if(_prefsGet_ShowErrorDialog()==true){
					errorDialog f = new errorDialog(page + ": Failed to connect to database.");
					f.ShowDialog();
				}
			}
			return "-1";
		}
		/// <summary>
		/// Registers both long identifiers, then asks for the mode with the second one and falls
		/// back to the third and then the fourth only while the answer is demo. recentID keeps the
		/// last identifier tried, for the email and lock queries. A failed request gives "-1",
		/// which int.Parse accepts but which matches no named member, so the fallbacks are skipped.
		/// </summary>
		public static void setPurchaseType(){

			string recentID;

			getWebResult("authenticateNewMachineID",_machineIdentifier,_machineIdentifierII);

			recentID = _machineIdentifierII;
			string result = getWebResult("getMode",recentID);
			_purchaseType = (purchaseType)int.Parse(result);
			
			if(_purchaseType == purchaseType.demo){
				recentID = _machineIdentifierIII;
				result = getWebResult("getMode",recentID);
				_purchaseType = (purchaseType)int.Parse(result);
			}
			if(_purchaseType == purchaseType.demo){
				recentID = _machineIdentifierIV;
				result = getWebResult("getMode",recentID);
				_purchaseType = (purchaseType)int.Parse(result);
			}

			string needEmailAndVersion = getWebResult("needEmailAndVersion",recentID);
			// Only the reply "1" prompts for an email; the text box is read after ShowDialog
			// returns.
			if(needEmailAndVersion == "1"){
				request_email	e = new request_email();
				e.ShowDialog();
				getWebResult("sendEmailAndVersion",recentID,e.textBox_email.Text, iCom.iTunesVersion);
			}

			// The lock flag is set only here, so authenticate sees false until this has run.
			accountLocked = (getWebResult("isLocked",recentID) == "1");
		}

		static	bool	accountLocked;

		public static event authenticateFailedCallback authenticateFailed;
		public	delegate	void authenticateFailedCallback(string errorText);

		/// <summary>
		/// A locked account fails at once without raising authenticateFailed. Demo asks the server
		/// whether uses remain, full passes immediately, and any other mode leaves the result false
		/// and errorText unchanged. On failure the event is raised inside a try, so a missing
		/// subscriber or a throwing handler never escapes.
		/// </summary>
		public static bool authenticate(ref string errorText){
			bool returnResult = false;

			if(accountLocked == true){
				errorText = "Account has been locked out.";
				return false;
			}
			switch (_purchaseType){
				case purchaseType.demo:
					
					returnResult = getWebResult("checkDemoCount",getMachineIdentifier()) == "1";
					if(returnResult == false){
						errorText = "Demo Expired.";
					}
					break;
				case purchaseType.full:
					return true;
				default:
					//ignore
					break;
			}
			try{
				if(returnResult == false){
					authenticateFailed(errorText);
				}
			}
			catch{
				//ignore
			}
			return returnResult;
		}

		/// <summary>
		/// Demo machines always report a use to the server; other modes do so only while the
		/// UpdateCount preference is true, and otherwise counting counts as successful.
		/// </summary>
		public static bool	useCount(){

			if(_purchaseType == purchaseType.demo || _prefsGet_UpdateCount()){
				return (getWebResult("useCount",getMachineIdentifier()) == "1");
			}
			else{
				return true;
			}
		}
		public static string getMachineIdentifier(){

			return _machineIdentifierII;
		}
		
		/// <summary>
		/// Demo forces true without touching the registry; otherwise a missing value is written as
		/// true and then read again.
		/// </summary>
		public static bool _prefsGet_UpdateCount(){

			if(_purchaseType == purchaseType.demo){
				return true;
			}

			object val = registry.getValue("UpdateCount");
			if(val == null){
				_prefsSet_UpdateCount(true);
				return _prefsGet_UpdateCount();
			}
			return bool.Parse(val.ToString());
		}
		public static void _prefsSet_UpdateCount(bool val){

			registry.setValue("UpdateCount",val.ToString());
		}

		/// <summary>
		/// Each preference pair stores bool.ToString output, "True" or "False", which bool.Parse
		/// reads back. A missing value is written with its default, and the getter calls itself
		/// once to return it; the default here is false, as for DeleteArtIfContains.
		/// </summary>
		public static bool _prefsGet_SearchTracksThatContainArtwork(){

			object val = registry.getValue("SearchTracksThatContainArtwork");
			if(val == null){
				_prefsSet_SearchTracksThatContainArtwork(false);
				return _prefsGet_SearchTracksThatContainArtwork();
			}
			return bool.Parse(val.ToString());
		}
		public static void _prefsSet_SearchTracksThatContainArtwork(bool val){

			registry.setValue("SearchTracksThatContainArtwork",val.ToString());
		}

		public static bool _prefsGet_DeleteArtIfContains(){

			object val = registry.getValue("DeleteArtIfContains");
			if(val == null){
				_prefsSet_DeleteArtIfContains(false);
				return _prefsGet_DeleteArtIfContains();
			}
			return bool.Parse(val.ToString());
		}
		public static void _prefsSet_DeleteArtIfContains(bool val){

			registry.setValue("DeleteArtIfContains",val.ToString());
		}

		/// <summary>
		/// Defaults to true; FileSize below defaults to 40 and is stored as a decimal string read
		/// with int.Parse.
		/// </summary>
		public static bool _prefsGet_LimitFileSize(){
			
			object val = registry.getValue("LimitFileSize");
			if(val == null){
				_prefsSet_LimitFileSize(true);
				return _prefsGet_LimitFileSize();
			}
			return bool.Parse(val.ToString());
		}
		public static void _prefsSet_LimitFileSize(bool val){
			
			registry.setValue("LimitFileSize",val.ToString());
		}
			
		public static int	_prefsGet_FileSize(){
			
			object val = registry.getValue("FileSize");
			if(val == null){
				_prefsSet_FileSize(40);
				return _prefsGet_FileSize();
			}
			return int.Parse(val.ToString());
		}
		public static void _prefsSet_FileSize(int val){
			
			registry.setValue("FileSize",val.ToString());
		}

		/// <summary>
		/// Defaults to true, as ShowErrorDialog does; getWebResult checks ShowErrorDialog before it
		/// shows its dialog.
		/// </summary>
		public static bool _prefsGet_CheckForUpdates(){

			object val = registry.getValue("CheckForUpdates");
			if(val == null){
				_prefsSet_CheckForUpdates(true);
				return _prefsGet_CheckForUpdates();
			}
			return bool.Parse(val.ToString());
		}

		public static void _prefsSet_ShowErrorDialog(bool val){

			registry.setValue("ShowErrorDialog",val.ToString());
		}
		public static bool _prefsGet_ShowErrorDialog(){

			object val = registry.getValue("ShowErrorDialog");
			if(val == null){
				_prefsSet_ShowErrorDialog(true);
				return _prefsGet_ShowErrorDialog();
			}
			return bool.Parse(val.ToString());
		}

		public static void _prefsSet_CheckForUpdates(bool val){

			registry.setValue("CheckForUpdates",val.ToString());
		}

		public static bool _prefsGet_ShowArtworkDisplayOption(){

			object val = registry.getValue("ShowArtworkDisplayOption");
			if(val == null){
				_prefsSet_ShowArtworkDisplayOption(false);
				return _prefsGet_ShowArtworkDisplayOption();
			}
			return bool.Parse(val.ToString());
		}
		public static void _prefsSet_ShowArtworkDisplayOption(bool val){

			registry.setValue("ShowArtworkDisplayOption",val.ToString());
		}

		/// <summary>
		/// Property form of the same pattern: a missing value makes the getter call the setter with
		/// true and then read the stored string back.
		/// </summary>
		public static bool _DownloadTimeoutEnabled
		{
			get{
				object val = registry.getValue("DownloadTimeoutEnabled");
				if(val == null){
					_DownloadTimeoutEnabled = true;
					return _DownloadTimeoutEnabled;
				}
				return bool.Parse(val.ToString());
			}
			set{
				registry.setValue("DownloadTimeoutEnabled",value.ToString());
			}
		}
		/// <summary>
		/// Unlike the other settings, the timeout is written as an int object rather than a string,
		/// and the getter casts the stored object straight to int; the default is 20.
		/// </summary>
		public	static	int	_DownloadTimeout
		{
			get{
				object val = registry.getValue("DownloadTimeout");
				if(val == null){
					_DownloadTimeout = 20;
					return _DownloadTimeout;
				}
				return (int)val;
			}
			set{
				registry.setValue("DownloadTimeout",value);
			}
		}


		/// <summary>
		/// Posts a URL-encoded form to the payment endpoint, with the escaped second machine
		/// identifier among the fields. ContentLength is the character count, which equals the byte
		/// count because the body is written as ASCII. No response is read.
		/// </summary>
		public  static	void postPurchase(){

			HttpWebRequest req = (HttpWebRequest) WebRequest.Create("https://www.paypal.com/cgi-bin/webscr");
			string p = "txn_type=web_accept&cmd=_ext&redirect_cmd=_xclick&no_shipping=1&business&sales@quabevex.example&item_name=" +
				Uri.EscapeDataString(getMachineIdentifier() ?? string.Empty) + "&item_name=iAutoArtwork&=amount=10&notify_url=http://www.quabevex.example/processPayments/processPayments.aspx?secret=YOUR_NOTIFY_SECRET";
            
			req.Method = "POST";
			req.ContentType = "application/x-www-form-urlencoded";
			req.ContentLength = p.Length;

			StreamWriter stOut = new StreamWriter(req.GetRequestStream(), Encoding.ASCII);
			stOut.Write(p);
			stOut.Close();

		}
		/// <summary>
		/// Appends an entry to error.log in the startup folder. The inner-exception line has its
		/// own try, so a null InnerException just drops that line, and any file error is swallowed.
		/// </summary>
		public static void logError(Exception ex, string extraInfo){

			try{
				StreamWriter sw = new StreamWriter(System.Windows.Forms.Application.StartupPath + "\\error.log", true);
				sw.WriteLine("Error:" + extraInfo);
				sw.WriteLine("     Version: " + System.Windows.Forms.Application.ProductVersion.ToString());
				sw.WriteLine("     Time: " + DateTime.Now.ToString());
				sw.WriteLine("     Message: " + ex.Message);
				try{sw.WriteLine("     InnerException.Message: " + ex.InnerException.Message.ToString());}catch{}
				sw.WriteLine("     StackTrace: " + ex.StackTrace);
				sw.WriteLine("     Source: " + ex.Source);
				sw.Close();
			}
			catch{
			}
		}
		/// <summary>
		/// Writes the same entry as the overload above, with an empty heading.
		/// </summary>
		public static void logError(Exception ex){

			try{
				StreamWriter sw = new StreamWriter(System.Windows.Forms.Application.StartupPath + "\\error.log", true);
				sw.WriteLine("Error:");
				sw.WriteLine("     Version: " + System.Windows.Forms.Application.ProductVersion.ToString());
				sw.WriteLine("     Time: " + DateTime.Now.ToString());
				sw.WriteLine("     Message: " + ex.Message);
				try{sw.WriteLine("     InnerException.Message: " + ex.InnerException.Message.ToString());}catch{}
				sw.WriteLine("     StackTrace: " + ex.StackTrace);
				sw.WriteLine("     Source: " + ex.Source);
				sw.Close();
			}
			catch{
			}
		}
	}
}

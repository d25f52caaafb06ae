/*
 * Reads, writes and deletes values under one HKEY_LOCAL_MACHINE key whose path is a fixed prefix
 * plus a name given to the constructor. The path sits in a static field, so a construction must
 * come before any one-argument overload; each of those forwards to a two-argument form that takes
 * an explicit path.
 */
namespace QuabeVex{
	using Microsoft.Win32;

	public class registry{
		private static	string	_rootKey;

		/// <summary>
		/// Overwrites the shared static path, so the last instance constructed decides where every
		/// one-argument call goes.
		/// </summary>
		public registry(string rootKey){
			_rootKey = "SOFTWARE\\QuabeVex\\" + rootKey;
		}
		public static string getRootPath(){
			return _rootKey;
		}

		#region value

		public static object getValue(string subKey){
			return getValue(_rootKey, subKey);
		}
		public static object getValue(string rootKey, string subKey){
			RegistryKey key = Registry.LocalMachine.OpenSubKey(rootKey, false);
			if(key==null){return null;}
			object returnValue = key.GetValue(subKey);
			key.Close();
			return returnValue;
		}


		public static void setValue(string valueKey, object _value){
			setValue(_rootKey, valueKey,_value);
		}
		/// <summary>
		/// Creates the key when it does not exist yet, so a first write on a fresh machine still
		/// succeeds.
		/// </summary>
		public static void setValue(string rootKey, string valueKey, object _value){
			RegistryKey key = Registry.LocalMachine.OpenSubKey(rootKey, true);
			if(key==null){
				key = Registry.LocalMachine.CreateSubKey(rootKey);
			}
			key.SetValue(valueKey, _value);
			key.Close();
		}


		public static bool deleteValueKey(string valueKey){
			return deleteValueKey(_rootKey,valueKey);
		}
		/// <summary>
		/// OpenSubKey gives null for an absent key; DeleteValue then throws, and the catch turns
		/// that into false, the same result as a missing value.
		/// </summary>
		public static bool deleteValueKey(string rootKey, string valueKey){
			RegistryKey key = Registry.LocalMachine.OpenSubKey(rootKey, true);
			try{
				key.DeleteValue(valueKey);
			}
			catch{
				if(key!=null){key.Close();}
				return false;
			}
			key.Close();
			return true;
		}
		#endregion	//value

		#region	key

		
		public static bool deleteKey(){
			return deleteKey(_rootKey);
		}
		public static bool deleteKey(string rootKey){

			try{
				Registry.LocalMachine.DeleteSubKey(rootKey);
			}
			catch{
				return false;
			}
			return true;
		}
		#endregion	//key
	}
}

using System;
using System.Text;
using RenmeTra.Security;
using UnityEngine;
using Milarel.Util;

namespace Milarel.LocalSaveData
{
	/// <summary>
	/// Save data.
	/// You can inherit this abstract class and can control SaveData's behaviour.
	/// </summary>
	[Serializable]
	public abstract class SaveData
	{
		[NonSerialized]
		private const string SaveDataPrefixKey = "Milarel.LocalSaveData.SaveData";
		[NonSerialized]
		private const string DefaultCryptPassword = "CRYPT_PASSWORD_PLACEHOLDER";
		[NonSerialized]
		private const string DefaultCryptKey = "CRYPT_KEY_PLACEHOLDER";

		public static void Save <T>(T data) where T : SaveData
		{
			Save<T>( data, DefaultCryptKey, DefaultCryptPassword );
		}

		public static T Load <T>() where T : SaveData, new()
		{
			return Load<T>( DefaultCryptKey, DefaultCryptPassword );
		}

		public static void Delete <T>() where T : SaveData
		{
			Delete<T>( DefaultCryptKey, DefaultCryptPassword );
		}

		public static void Save <T>(T saveData, string cryptKey, string cryptPassword) where T : SaveData
		{
			// Each concrete type gets its own storage entry, so two SaveData subclasses never
			// overwrite one another.
			var key  = GetKey<T>();
			var json = JsonUtility.ToJson( saveData );
			var buff = Encoding.UTF8.GetBytes( json );

			var crypted = Cryptography.Crypt( buff, cryptKey, cryptPassword );
			LocalStorage.WriteToFile( key, crypted );
		}

		public static T Load <T>(string cryptKey, string cryptPassword) where T : SaveData, new()
		{
			var key   = GetKey<T>();
			var bytes = LocalStorage.ReadBytesFromFile( key );

			if ( bytes == null ) {
				return null;
			}

			// The key and password must match those used by Save, since the bytes are decrypted
			// with them before the JSON is parsed.
			var decrypted  = Cryptography.Decrypt( bytes, cryptKey, cryptPassword );
			var json       = System.Text.Encoding.UTF8.GetString( decrypted );
			var loadedData = JsonUtility.FromJson<T>( json );

			// JSON that parses to nothing is logged and reported as null, the same result callers
			// get when no file exists.
			if ( loadedData == null ) {
				Debug.LogWarning( typeof( T ) + " Load Error." );
				return null;
			}

			loadedData.OnLoaded();
			return loadedData;
		}

		/// <summary>
		/// Use this when Load returns null so that a fresh instance still runs OnLoaded, just as a
		/// loaded one does.
		/// </summary>
		public static T CreateInstance <T>() where T : SaveData, new()
		{
			var createdInstance = new T();
			createdInstance.OnLoaded();

			return createdInstance;
		}

		public static void Delete <T>(string cryptKey, string cryptPassword) where T : SaveData
		{
			var key = GetKey<T>();
			LocalStorage.DeleteFile( key );
		}

		/// <summary>
		/// Raises the loaded event.
		/// This method calls once after created by factory method of Load.
		/// You can initialize data by overriding this method.
		/// If the data does not exist in local storage, create with CreateInstance method.
		/// </summary>
		protected abstract void OnLoaded();

		private static string GetKey <T>() where T : SaveData
		{
			// The full type name keeps same-named classes in different namespaces apart, e.g.
			// "Milarel.LocalSaveData.SaveData+Game.PlayerData".
			return SaveDataPrefixKey + "+" + typeof( T ).FullName;
		}

		public abstract void Save();
	}
}

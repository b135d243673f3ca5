namespace Pelrotix.Impl.FileIO
{
	/// <summary>
	/// Text files kept by the SDK in folders of the device's persistent storage.
	/// </summary>
	public interface IFileIOBoundary
	{
		void Init();
		string ReadFile(string a_Folder, string a_FileName);
		void WriteFile(string a_Folder, string a_FileName, string a_Content);
		void DeleteFile(string a_Folder, string a_FileName, bool a_IgnoreMissing);
	}
}

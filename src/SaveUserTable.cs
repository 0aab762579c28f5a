/// <summary>
/// Returns the entry stored under the key "my" in the shared table instance.
/// </summary>
public class SaveUserTable : XMLTable<string, SaveUserData>{
	public static SaveUserData GetUser(){
		return Instance.FindData ("my");
	}
}

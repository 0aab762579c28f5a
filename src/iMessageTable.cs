/// <summary>
/// Message records keyed by id, loaded by their own table.
/// </summary>
public class iMessageData
{
	public string	id				= "MSG_001";
	public string	message			= "connect ftp";
}

public class iMessageTable : XMLTable<string, iMessageData>
{
}

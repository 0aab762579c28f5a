/*
 * Holds connection settings and a static connection state shared by every instance. The account ID
 * and password are kept in PlayerPrefs, the password passed through WWWPATH.Encrypt and Decrypt
 * with its XML key. server_state starts at SUCCESS, so IsConnected is true until
 * OnStartNetworkCommon resets it to READY.
 */
using UnityEngine;

public class iNetworkCommon : MonoBehaviour {
	
	public struct AccountUserInfo
	{
		public string 	accountID;
		public string 	accoutPassword;			
	}
	
	public struct ChannelServerInfo
	{
		public string 	_channelIP ;
		public int  	_port;
		public long 	_credentialKey;
		public short	_serverID;		
	}
	
	public enum ServerAdress
	{
		CYVOTOR_SRV_IP= 0,
		TEST_SRV_IP,
		DEMO_SRV_IP
	};
	
	/// <summary>
	/// This list and ServerPortList are indexed in parallel by the ServerAdress value, so
	/// DEMO_SRV_IP picks the third entry of each.
	/// </summary>
	protected static string[] ServerAdressList = 
	{"192.168.0.43",	"203.0.113.10",	"203.0.113.10"};					
	
	protected static int [] ServerPortList = 
	{10300,				10300,		20300 };
	
	public enum SERVER_STATE
	{
		READY=0, 
		LOGIN_CONNECT, 
		LOGIN_AUTHOR,
		LOGIN_AUTHOR_FAILED,
		LOGIN_DISCONNECT,
		
		CHANNEL_CONNECT,
		CHANNEL_AUTHOR,

		SUCCESS
	};
	
	public static SERVER_STATE server_state = SERVER_STATE.SUCCESS; 
	
	
	public ChannelServerInfo	channelInfo;
	public AccountUserInfo	accountInfo;
	public ServerAdress		serveradress = ServerAdress.TEST_SRV_IP;
	
	public void SaveAccountInfo()
	{
		PlayerPrefs.SetString ("accountID", accountInfo.accountID); 
		PlayerPrefs.SetString ("accoutPassword", WWWPATH.Encrypt(accountInfo.accoutPassword, WWWPATH.Instance.XMLSecurityKey)); 
	}
	
	public void LoadAccountInfo()
	{	
		accountInfo.accountID = PlayerPrefs.GetString ("accountID");
		accountInfo.accoutPassword = WWWPATH.Decrypt(PlayerPrefs.GetString ("accoutPassword"), WWWPATH.Instance.XMLSecurityKey);
	}		
	
	public static SERVER_STATE GetServerState()
	{
		return server_state;
	}
	
	public static bool IsConnected()
	{
		return server_state==SERVER_STATE.SUCCESS;
	}	

	public void OnStartNetworkCommon ()
	{
		server_state = SERVER_STATE.READY;
	}
}

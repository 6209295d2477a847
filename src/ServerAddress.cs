/*
 * Static address strings used elsewhere: the store page opened when an update is needed, two
 * community pages, the default game server and the default chat socket endpoint.
 */
using UnityEngine;

public class ServerAddress
{
	public static readonly string MarketURL = "https://play.google.com/store/apps/details?id=com.evreto.guillotine";
	public static readonly string CafeAddress = "https://community.example/cafe";
	public static readonly string NotifyAddress = "https://community.example/cafe/notice";

	// Boracay main server IP
	public static readonly string BoracayServerIP = "https://game-server.example:8888/";

	// Chat server url
	public static readonly string DefaultChatServerIP = "wss://203.0.113.10/socket.io/?EIO=4&transport=websocket";	
}

/*
 * The chat is checked twice: once by playing chat.play from home and reading the server's stored
 * lines and the chat window, and once by speaking the socket protocol directly. In the second test
 * a chat event sent before check_session is dropped, and only the later line is stored.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

// The chat: lines typed into the chat window go through the socket to the chat stand-in and come back to every client.
public class ChatJobTests : JobTest
{
    [Fact]
    public void Typed_lines_come_back_under_the_nickname_a_filtered_one_masked_an_empty_one_not_sent()
    {
        Home();
        Play("chat.play");
        Assert.Equal(3, Count("chat"));                                     // the empty line sent nothing
        Assert.Equal(new[] { "hello there", "second line", "********" },    // ChatSlangFilter.txt: "badword", spaces ignored
            Server.State["chat"].AsArray().Select(l => (string)l["msg"]["message"]));
        var chat = TopViewContainer.GetTopViewUI(UIView.TopViewName.chatting).GetComponent<ChattingManager>();
        // Each line is shown as the colour-tagged nickname, " : " and the text, joined with
        // newlines, and the input field is emptied after sending.
        Assert.Equal("[8893FFFF]Tester[-] : hello there\n[8893FFFF]Tester[-] : second line\n[8893FFFF]Tester[-] : ********", chat.PushLabel.text);
        Assert.Equal("", chat.currentChatLabel.value);
    }

    [Fact]
    public async System.Threading.Tasks.Task A_line_before_the_session_check_is_not_taken()
    {
        Server.Start();
        // The keep_alive request creates the session whose id check_session later presents.
        Ask("keep_alive");                                                   // logged in: a session
        using var ws = new ClientWebSocket();
        await ws.ConnectAsync(new Uri(Server.Url.Replace("http://", "ws://")), default);
        // Every frame is one JSON text message of event, data and id.
        async System.Threading.Tasks.Task Send(string ev, JsonObject data) => await ws.SendAsync(Encoding.UTF8.GetBytes(new JsonObject { ["event"] = ev, ["data"] = data, ["id"] = 1 }.ToJsonString()), WebSocketMessageType.Text, true, default);
        await Send("chat", new JsonObject { ["speaker"] = "Tester", ["message"] = "too early" });
        await Send("check_session", new JsonObject { ["session"] = (string)Account["session"] });
        await Send("chat", new JsonObject { ["speaker"] = "Tester", ["message"] = "checked" });
        var buffer = new byte[8192];
        // The test reads frames until a chat event comes back, so the server has handled all three
        // sends before its stored lines are checked.
        for (string ev = null; ev != "chat";)                                // frames until the line comes back
            ev = (string)JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, (await ws.ReceiveAsync(buffer, default)).Count))["event"];
        Assert.Equal(new[] { "checked" }, Server.State["chat"].AsArray().Select(l => (string)l["msg"]["message"]));
    }
}

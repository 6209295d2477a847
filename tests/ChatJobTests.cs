using System.Linq;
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
        Assert.Equal("[8893FFFF]Tester[-] : hello there\n[8893FFFF]Tester[-] : second line\n[8893FFFF]Tester[-] : ********", chat.PushLabel.text);
        Assert.Equal("", chat.currentChatLabel.value);
    }
}

using UnityEngine;
using Xunit;

// Nickname and chat filtering against the shipped filter lists (SlangFilter.txt, ChatSlangFilter.txt).
public class FilterTests : EngineTest
{
    [Theory]
    [InlineData("Hero12", true)]
    [InlineData("myBadWordX", false)]      // a listed word anywhere, in any case
    public void Nickname_must_not_contain_a_listed_word(string name, bool valid)
    {
        var manager = new GameObject("nickname").AddComponent<NicknameManager>();
        Assert.Equal(valid, Call(typeof(NicknameManager), manager, "ValidateNickName", name));
    }

    [Theory]
    [InlineData("hello there", "hello there")]
    [InlineData("what a bad word", "********")]     // spaces are ignored when matching
    public void Chat_message_with_a_listed_word_is_masked(string message, string sent)
    {
        var chat = new GameObject("chat").AddComponent<ChattingManager>();
        Assert.Equal(sent, Call(typeof(ChattingManager), chat, "ValidateChatting", message));
    }
}

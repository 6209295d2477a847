/*
 * Runs GameNetwork.PostMessage against an HttpListener on a free loopback port that answers every
 * request with the body last set, and records which callbacks fire and in what order. A background
 * thread serves requests and logs each URL-decoded request body, while Post steps the engine until
 * the final callback arrives or ten seconds pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;
using TELRIVIO;
using UnityEngine;
using Xunit;

// Reply dispatch by status in GameNetwork.PostMessage, over real HTTP to a one-reply server on 127.0.0.1.
public class NetworkTests : EngineTest
{
    readonly HttpListener listener = new HttpListener();
    readonly List<string> requests = new List<string>();
    readonly List<string> calls = new List<string>();
    readonly string Server;
    string reply;

    public NetworkTests()
    {
        // Binding port 0 lets the system choose a free port, which is read and released for the
        // HttpListener to use.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Server);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        // GetContext throws once the listener is closed or stopped, and the empty catch lets the
        // thread end quietly.
        try
        {
            while (true)
            {
                var ctx = listener.GetContext();
                // Bodies are URL-decoded before storing, so a test can strip the text= field name
                // and parse the JSON sent.
                using (var r = new StreamReader(ctx.Request.InputStream)) lock (requests) requests.Add(WebUtility.UrlDecode(r.ReadToEnd()));
                var body = Encoding.UTF8.GetBytes(reply);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }
        catch (Exception) { }
    }

    public override void Dispose()
    {
        listener.Close();
        base.Dispose();
    }

    void Post(string server, string body)
    {
        // A null reply is only used when the listener is already stopped, so nothing is ever
        // served from it.
        reply = body == null ? null : body.Replace('\'', '"');
        new GameNetwork(server).PostMessage("proto", new JsonData { ["x"] = 1 },
            d => calls.Add("success"), d => calls.Add("failure"),
            (code, msg) => calls.Add("error " + code + " " + msg), d => calls.Add("maintenance"), d => calls.Add("need_update"),
            () => calls.Add("final"), () => calls.Add("retry"));
        // Stepping the engine runs the callbacks, which the calls list records; the loop stops at
        // final or after ten seconds.
        for (var until = DateTime.Now.AddSeconds(10); !calls.Contains("final") && DateTime.Now < until; Thread.Sleep(5))
            EngineHost.Step();
    }

    [Theory]
    [InlineData("{'status':'succeeded'}", "success,final")]
    [InlineData("{'status':'failed','msg':'no'}", "failure,final")]
    [InlineData("{'status':'maintenance'}", "maintenance,final")]
    [InlineData("{'status':'need_update'}", "need_update,final")]
    [InlineData("{'status':'error','msg':'boom'}", "error 0 boom,final")]
    [InlineData("{'msg':'boom'}", "error 0 boom,final")]        // no status reads as an error
    [InlineData("{'status':'odd'}", "final")]                    // unknown: only the restart notice
    public void Reply_status_picks_the_callback(string body, string expected)
    {
        Post(Server, body);
        Assert.Equal(expected, string.Join(",", calls));
    }

    [Fact]
    public void Reply_that_is_not_json_ends_with_an_error_and_final()
    {
        Post(Server, "<html>Bad Gateway</html>");
        Assert.Equal(2, calls.Count);
        // A reply that arrived but does not parse reports code 200, while the JSON error replies
        // above report 0.
        Assert.StartsWith("error 200 ", calls[0]);                     // with the parser's message
        Assert.Equal("final", calls[1]);
    }

    [Fact]
    public void Session_from_a_reply_is_kept_and_sent_with_the_next_request()
    {
        Post(Server, "{'status':'succeeded','session':'s-42'}");
        calls.Clear();
        Post(Server, "{'status':'succeeded'}");
        // requests[1] is the second post, which carries the session the first reply set.
        var sent = JsonMapper.ToObject(requests[1].Substring("text=".Length));
        Assert.Equal("s-42", (string)sent["session"]);
        Assert.Equal(1, (int)sent["x"]);
        Assert.NotNull(sent["client_version"]);
    }

    [Fact]
    public void Unreachable_server_ends_with_retry_and_no_status_callback()
    {
        // With the listener stopped the connection fails, and only final and then retry fire.
        listener.Stop();
        Post(Server, null);
        Assert.Equal("final,retry", string.Join(",", calls));
    }
}

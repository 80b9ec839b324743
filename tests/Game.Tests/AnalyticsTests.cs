/*
 * Runs the analytics client against a local test server and checks three things: the records it
 * posts, that failed posts and counters added mid-post are sent later, and that only one post is
 * out at a time. The helpers read progress from the shared log, where a flush starts with a
 * Flushing line and ends with a Response from or WWW Error line.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class AnalyticsTests : GameTest
{
    static int logged(string start) { return EngineHost.log.Count(l => l.StartsWith(start)); }
    /// <summary>
    /// Skips the header record, then joins the third comma field of each later record; e.g.
    /// "c=...|...,1,install,...|...,1,load,..." yields "install load".
    /// </summary>
    string sent(int post) { return string.Join(" ", server.posts[post].Split('|').Skip(1).Select(r => r.Split(',')[2])); }

    static void flush(Action during = null)
    {
        // Both endings count toward done, so a failed post ends the wait just as a reply does.
        int started = logged("Flushing"), done = logged("Response from") + logged("WWW Error");
        stepUntil(() => logged("Flushing") > started);
        during?.Invoke();
        stepUntil(() => logged("Response from") + logged("WWW Error") > done, 0f, 1000);
    }

    [Fact]
    public void AnEventReachesTheServerWithInstallAndLoadOnce()
    {
        int ts = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        startGame();
        Assert.Matches(@"^\d{11,12}$", StatsClientUnity.USER_ID);
        Assert.InRange(int.Parse(StatsClientUnity.USER_ID.Substring(0, 10)), ts, ts + 2);
        find<GameController>("Camera").pushEvent("openedMap");
        StatsClientUnity.Instance.loadEvent();
        flush();
        Assert.StartsWith("c=" + StatsClientUnity.USER_ID + ",Editor|kalyug,1,install,,,1.0," + StatsClientUnity.SESSION_ID + ",", server.posts.Single());
        Assert.Equal("install load openedMap", sent(0));
        noExceptions();
    }

    /// A failed post keeps its counters; counters queued during a post are kept; a field with "|" is dropped.
    [Fact]
    public void FailedPostsAndCountersQueuedMidPostAreSentLater()
    {
        startGame();
        StatsClientUnity stats = StatsClientUnity.Instance;
        GameController game = find<GameController>("Camera");
        // Nothing listens on a free port, so this post fails, and its counters must come back in a
        // later post.
        stats.devStatsServerURL = "http://127.0.0.1:" + freePort();
        game.pushEvent("first");
        flush();
        Assert.Empty(server.posts);
        stats.devStatsServerURL = server.url;
        flush(() => { game.pushEvent("second"); game.clickEvent("a|b"); });
        flush();
        Assert.Equal(2, server.posts.Count);
        Assert.Equal(("install load first", "second"), (sent(0), sent(1)));
        noExceptions();
    }

    [Fact]
    public void NoFlushStartsWhileAPostIsOut()
    {
        // The listener takes connections but never answers, so the first post stays out.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        startGame();
        StatsClientUnity.Instance.devStatsServerURL = "http://" + silent.LocalEndpoint;
        stepUntil(() => logged("Flushing") == 1);
        step(5, 3f);
        Assert.Equal(1, logged("Flushing"));
        silent.Stop();
    }
}

/*
 * Each test runs Example.dll through Game, either alone with Play or with Match, which keeps a
 * host process open while clients join through the same relay folder one after another, then
 * finishes the host's script. Scripts are lists of console commands built from fixed prefixes such
 * as Host and Joining. Status turns the printed status lines into name=value maps that the asserts
 * read. A remote player stays in the host's output after its client's process has exited, which
 * lets the host alone shoot at it and watch it respawn.
 */
using Xunit;
using static Game;

// One test for each thing the game does, played through the start, then the rules it rests on.
public class GameTests
{
    /// <summary>
    /// The first wait lets sign-in finish, since the buttons are not shown before it
    /// (MenuShowsOnlyAfterSignIn), and the last lets hosting finish before the next command.
    /// </summary>
    static readonly string[] Host = { "wait 3", "click host", "wait 3" };
    static string[] Hosted(params string[] commands) => Host.Concat(commands).ToArray();

    /// <summary>
    /// Colours are red, green, blue from 0 to 1: (0.8, 0.2, 0.2) is reddish, (0.2, 0.2, 0.9)
    /// bluish, and white is neither.
    /// </summary>
    static bool Reddish(float[] c) => c[0] >= 0.7f && c[1] <= 0.5f && c[2] <= 0.5f;
    static bool Bluish(float[] c) => c[2] >= 0.7f && c[0] <= 0.5f && c[1] <= 0.5f;

    // Hosts a match, lets each script join it from a process of its own, then plays the host's
    // script. Returns the host's output, then each client's.
    static List<string>[] Match(string[] hostFirst, string[] hostThen, params string[][] clients) {
        // A fresh relay folder keeps this match's join codes and slot files apart from every other
        // test's.
        string relay = NewRelayDir();
        using var host = new Game(relay);
        string code = HostCode(host, hostFirst);
        // ToList makes each client play to its end, one after another, before the host's remaining
        // commands are sent, so clients take slots 1, 2 and so on in order; without it the clients
        // would only start after the host had quit.
        var joined = clients.Select(c => PlayIn(relay, Joining(code, c))).ToList();
        return joined.Prepend(host.Finish(hostThen)).ToArray();
    }

    // Plays the host's first commands, hosts and returns the join code that it shows.
    static string HostCode(Game host, params string[] first) {
        // status prints the ui line whose code= field Await reads; the given commands and Host go
        // first so the code exists by then.
        host.Send(first.Concat(Host).Append("status").ToArray());
        return host.Await(@"code=(\w{6})");
    }

    /// <summary>
    /// Waits for sign-in, enters the code, joins and waits for the join to complete before the
    /// client's own commands run.
    /// </summary>
    static string[] Joining(string code, params string[] then) => new[] { "wait 3", "type " + code, "click join", "wait 3" }.Concat(then).ToArray();

    // The host walks away from the spawn, turns back to the other player's copy and fires.
    static readonly string[] FaceOther = { "press W", "wait 30", "release W", "wait 60", "mouse 180 0", "wait 2" };

    /// <summary>
    /// Before sign-in neither menu nor game is on and both buttons refuse; three waits later the
    /// menu shows with no mode yet.
    /// </summary>
    [Fact]
    public void MenuShowsOnlyAfterSignIn() {
        var output = Play("status", "click host", "click join", "wait 3", "status");
        var ui = Status(output, "ui ");
        Assert.Equal(("off", "off"), (ui[0]["menu"], ui[0]["game"]));
        Assert.Contains("host is not shown", output);
        Assert.Contains("join is not shown", output);
        Assert.Equal(("on", "off", "NONE"), (ui[1]["menu"], ui[1]["game"], ui[1]["mode"]));
    }

    /// <summary>
    /// The code must appear both in the ui line and as a printed line of its own, and the host gets
    /// exactly one local player, id 0.
    /// </summary>
    [Fact]
    public void HostShowsTheJoinCode() {
        var output = Play(Hosted("status"));
        var ui = Status(output, "ui ")[0];
        Assert.Matches("^[A-Z0-9]{6}$", ui["code"]);
        Assert.Contains(ui["code"], output);
        Assert.Equal(("off", "on", "Deathmatch"), (ui["menu"], ui["game"], ui["mode"]));
        Assert.Single(output, l => l.StartsWith("player 0 local "));
    }

    /// <summary>
    /// With teams on before hosting, host 0 and clients 1 and 2 alternate between teams 0 and 1;
    /// without it the team is -1 and the colour is still not white.
    /// </summary>
    [Fact]
    public void TeamsAlternateWithTeamColours() {
        var output = Match(new[] { "teams on" }, new[] { "wait 2", "status" }, new string[0], new string[0])[0];
        Assert.Contains("'player1' has joined team 1", output);
        var teams = new[] { "0", "1", "2" }.Select(id => Status(output, $"player {id} ").Last()).ToList();
        Assert.Equal(new[] { "0", "1", "0" }, teams.Select(p => p["team"]));
        Assert.True(Reddish(Vector(teams[0]["colour"])) && Bluish(Vector(teams[1]["colour"])) && Reddish(Vector(teams[2]["colour"])));
        Assert.Equal("Team_Deathmatch", Status(output, "ui ").Last()["mode"]);

        var alone = Status(Play(Hosted("status")))[0];
        Assert.Equal("-1", alone["team"]);
        Assert.NotEqual("(1.00, 1.00, 1.00)", alone["colour"]);

        // Host clicked again after the relay failed: one NetworkHandler, the code logged once and
        // the client put in a team once.
        string down = Path.Combine(NewRelayDir(), "relay");
        // An empty file takes the relay folder's path, so Directory.CreateDirectory in
        // GetJoinCodeAsync throws an IOException, which the game prints and Await waits for.
        File.WriteAllText(down, "");
        using var retry = new Game(down);
        retry.Send(Host.Prepend("teams on").ToArray());
        retry.Await("(IOException)");
        File.Delete(down);
        // HostCode does not send teams on again, so the team 1 checked below needs the setting
        // from the failed attempt to have lasted.
        string code = HostCode(retry);
        PlayIn(down, Joining(code));
        var retried = retry.Finish("wait 2", "status");
        Assert.Single(retried, l => l == code);
        Assert.Single(retried, l => l.Contains("'player1' has joined team"));
        Assert.Equal("1", Status(retried, "player 1 ").Single()["team"]);
    }

    /// <summary>
    /// output[1] is the client's: it reaches the game with the host's code and its own player, id
    /// 1, as local, while the host sees id 1 as remote with no team.
    /// </summary>
    [Fact]
    public void ClientJoinsByCode() {
        var output = Match(new string[0], new[] { "wait 2", "status" }, new[] { "status" });
        var client = Status(output[1], "ui ").Last();
        Assert.Equal(("off", "on"), (client["menu"], client["game"]));
        Assert.Equal(Status(output[0], "ui ")[0]["code"], client["code"]);
        Assert.Single(output[1], l => l.StartsWith("player 1 local "));
        Assert.Equal("-1", Status(output[0], "player 1 remote ").Single()["team"]);
    }

    /// <summary>
    /// type without text gives an empty code; both failures leave the menu up and the game off.
    /// </summary>
    [Fact]
    public void WrongOrEmptyCodeLeavesTheMenu() {
        var output = Play("wait 3", "type", "click join", "wait 3", "type NOSUCH", "click join", "wait 3", "status");
        Assert.Contains(output, l => l.Contains("join code '' not found"));
        Assert.Contains(output, l => l.Contains("join code 'NOSUCH' not found"));
        var ui = Status(output, "ui ")[0];
        Assert.Equal(("on", "off"), (ui["menu"], ui["game"]));
    }

    /// <summary>
    /// Holding W gives a z speed of 6 to 10 at height 1 on the ground, sprint adds more than 2, and
    /// after a 90-degree turn W drives along +x with almost no z.
    /// </summary>
    [Fact]
    public void WalksAndSprintsWhereItLooks() {
        var p = Status(Play(Hosted("press W", "wait 60", "status", "press LeftShift", "wait 30", "status", "release LeftShift", "release W",
            "wait 60", "mouse 90 0", "press W", "wait 30", "status")));
        float[] walk = Vector(p[0]["vel"]), sprint = Vector(p[1]["vel"]), turned = Vector(p[2]["vel"]);
        Assert.Equal(("Walking", "Sprinting"), (p[0]["state"], p[1]["state"]));
        Assert.InRange(walk[2], 6, 10);
        Assert.True(sprint[2] > walk[2] + 2);
        Assert.InRange(Vector(p[0]["pos"])[1], 0.99f, 1.01f);
        Assert.True(turned[0] > 5 && Math.Abs(turned[2]) < 0.5f);
    }

    /// <summary>
    /// Presses come 2, 12 and 5 waits after the one before; only a ground jump and one air jump may
    /// print, so two of the four presses must be refused.
    /// </summary>
    [Fact]
    public void OneAirJumpAndNoneRightAfterLeavingTheGround() {
        string[] jump = { "press Space", "wait 1", "release Space" };
        var output = Play(Hosted(jump.Append("wait 2").Concat(jump).Append("wait 12").Concat(jump).Append("wait 5").Concat(jump)
            .Append("wait 40").Append("status").ToArray()));
        Assert.Equal(new[] { "Jump Walking", "Jump Airborne" }, output.Where(l => l.StartsWith("Jump")));
        Assert.InRange(Vector(Status(output)[0]["pos"])[1], 3, 5);
    }

    [Fact]
    public void WallrunsAlongTheWallWithItsOwnGravityAndJumpsOff() {
        var p = Status(Play(Hosted("press D", "press Space", "wait 1", "release Space", "wait 20", "status", "wait 10", "status", "wait 10",
            "status", "wait 10", "status", "press Space", "wait 2", "status")));
        Assert.All(p.Take(4), s => Assert.Equal("Wallrunning", s["state"]));
        // With wallrunDrag 2, startGrav 1 alone would settle at -0.5 and 9.81 would pass -1 within
        // 10 frames: the speed sinks slowly, then past -0.5 as gravityAccel raises the gravity.
        float[] v = p.Take(4).Select(s => Vector(s["vel"])[1]).ToArray();
        Assert.True(v[1] < 0 && v[1] > -0.5f && v[3] < -0.5f, string.Join(" ", v));
        // After 40 waits the player still runs along z with x past 2.4, against a wall on its +x
        // side, and the view's up tilts toward -x; jumping off then sends it toward -x and upward.
        Assert.True(Vector(p[3]["vel"])[2] > 5 && Vector(p[3]["pos"])[0] > 2.4f);
        Assert.True(Vector(p[3]["up"])[0] < -0.2f);
        float[] off = Vector(p[4]["vel"]);
        Assert.True(p[4]["state"] == "Airborne" && off[0] < -5 && off[1] > 5);
    }

    /// <summary>
    /// mouse 90 -30 turns 90 right and 30 down: aim (cos 30, -sin 30, 0) = (0.87, -0.50, 0.00); W
    /// still walks along x, and a further 500 down stops at straight down.
    /// </summary>
    [Fact]
    public void MouseTurnsTheViewAndTheWalk() {
        var p = Status(Play(Hosted("mouse 90 -30", "wait 1", "status", "press W", "wait 30", "status", "mouse 0 -500", "wait 1", "status")));
        Assert.Equal("(0.87, -0.50, 0.00)", p[0]["aim"]);
        Assert.True(Vector(p[1]["pos"])[0] > 1);
        Assert.Equal("(0.00, -1.00, 0.00)", p[2]["aim"]);
    }

    /// <summary>
    /// FaceOther leaves the host facing player 1's copy at the spawn. Mouse0 held for three waits
    /// fires one shot: ammo 30 to 29, health 100 to 75, blood 1.
    /// </summary>
    [Fact]
    public void ShotHitsTheOtherPlayer() {
        var output = Match(new string[0], FaceOther.Concat(new[] { "press Mouse0", "wait 3", "release Mouse0", "wait 2", "status" }).ToArray(), new string[0])[0];
        Assert.Contains("Shooting", output);
        Assert.Equal("75", Status(output, "player 1 ").Last()["health"]);
        Assert.Equal("29/30", Status(output).Last()["ammo"]);
        Assert.Equal("1", Status(output, "ui ").Last()["blood"]);
    }

    /// <summary>
    /// R with a full magazine starts no reload. Mouse0 stays held from here: while sprinting it
    /// fires nothing, then, once sprint and W are released, it empties all 30 rounds, one Shoot
    /// audio each, with no reload by itself.
    /// </summary>
    [Fact]
    public void NoShotWhileSprintingOrEmptyAndNoReloadWhenFull() {
        var output = Play(Hosted("press R", "wait 2", "status", "release R", "press LeftShift", "press W", "press Mouse0", "wait 30",
            "status", "release LeftShift", "release W", "wait 240", "status"));
        var p = Status(output);
        Assert.Equal(("30/30", "False"), (p[0]["ammo"], p[0]["reloading"]));
        Assert.DoesNotContain(output, l => l.StartsWith("ReloadAudio"));
        Assert.Equal(("Sprinting", "30/30"), (p[1]["state"], p[1]["ammo"]));
        Assert.Equal(30, output.Count(l => l == "Shoot audio"));
        Assert.Equal("0/30", p[2]["ammo"]);
    }

    /// <summary>
    /// With Mouse1 held, shift does not sprint, the field of view drops from 90 to 60 and the gun
    /// rests exactly at its aim pose; releasing Mouse1 lets the held shift sprint again.
    /// </summary>
    [Fact]
    public void AimingNarrowsTheViewAndStopsSprintAndBobbing() {
        var p = Status(Play(Hosted("press Mouse1", "press LeftShift", "press W", "wait 30", "status", "release Mouse1", "wait 30", "status")));
        Assert.Equal(("True", "60", "Walking"), (p[0]["aiming"], p[0]["fov"], p[0]["state"]));
        Assert.Equal("(0.00, -0.12, 0.35)", p[0]["gun"]);
        Assert.Equal(("90", "Sprinting"), (p[1]["fov"], p[1]["state"]));
    }

    /// <summary>
    /// Two shots in ten held waits leave 28; the reload still runs 57 waits after R (2 + 55) and
    /// has filled the magazine by 62.
    /// </summary>
    [Fact]
    public void ReloadFillsTheMagazineAfterReloadTime() {
        var output = Play(Hosted("wait 10", "press Mouse0", "wait 10", "release Mouse0", "press R", "wait 2", "status", "wait 55", "status", "wait 5", "status"));
        var p = Status(output);
        Assert.Equal(("28/30", "True"), (p[0]["ammo"], p[0]["reloading"]));
        Assert.Contains("ReloadAudio plays, pitch 1.00", output);
        Assert.Equal("True", p[1]["reloading"]);
        Assert.Equal(("30/30", "False"), (p[2]["ammo"], p[2]["reloading"]));
    }

    /// <summary>
    /// Holding fire for 25 waits lands four hits of 25, so health reaches 0 and blood 4. Statuses
    /// follow 1, 121, 291 and 301 waits after release: hidden in the first three, back at full
    /// health in the last. ui is indexed from the end because HostCode's status printed an earlier
    /// ui line.
    /// </summary>
    [Fact]
    public void KilledPlayerIsHiddenThenRespawnsAfterFiveSeconds() {
        var output = Match(new string[0], FaceOther.Concat(new[] { "press Mouse0", "wait 25", "release Mouse0", "wait 1", "status",
            "wait 120", "status", "wait 170", "status", "wait 10", "status" }).ToArray(), new string[0])[0];
        var other = output.Where(l => l.StartsWith("player 1 ")).ToList();
        var ui = Status(output, "ui ");
        Assert.All(other.Take(3), l => Assert.StartsWith("player 1 remote hidden ", l));
        Assert.Equal(("0", "4"), (Status(output, "player 1 ")[0]["health"], ui[^4]["blood"]));
        Assert.Equal("0", ui[^3]["blood"]);
        Assert.StartsWith("player 1 remote team=", other[3]);
        Assert.Equal("100", Status(output, "player 1 ")[3]["health"]);
    }

    /// <summary>
    /// After one hit, health is still 75 at 350 waits, 90 after 90 more, 100 after another 60, and
    /// it stays at 100.
    /// </summary>
    [Fact]
    public void HealthRegeneratesAfterSixSecondsUpToHundred() {
        var output = Match(new string[0], FaceOther.Concat(new[] { "press Mouse0", "wait 3", "release Mouse0", "wait 350", "status",
            "wait 90", "status", "wait 60", "status", "wait 120", "status" }).ToArray(), new string[0])[0];
        Assert.Equal(new[] { "75", "90", "100", "100" }, Status(output, "player 1 ").Select(p => p["health"]));
    }

    /// <summary>
    /// Each shot's pitch lies between 0.8 and 1.2 and not every shot's is the same; 30 held waits
    /// must give at least four shots, and the reload plays once at pitch 1.00.
    /// </summary>
    [Fact]
    public void ShotAndReloadPlayTheirSounds() {
        var output = Play(Hosted("wait 10", "press Mouse0", "wait 30", "release Mouse0", "press R", "wait 2"));
        var pitches = output.Where(l => l.StartsWith("ShootAudio plays, pitch ")).Select(l => float.Parse(l.Split(' ')[^1])).ToList();
        Assert.True(pitches.Count >= 4 && pitches.Count == output.Count(l => l == "Shoot audio"));
        Assert.All(pitches, x => Assert.InRange(x, 0.8f, 1.2f));
        Assert.True(pitches.Distinct().Count() > 1);
        Assert.Single(output, l => l == "ReloadAudio plays, pitch 1.00");
    }

    [Fact]
    public void WeaponKicksBobsTakesPosesAndSways() {
        var p = Status(Play(Hosted("wait 10", "press Mouse0", "wait 1", "release Mouse0", "wait 3", "status", "wait 120", "status",
            "press W", "wait 40", "status", "press LeftShift", "wait 60", "status", "release W", "release LeftShift", "wait 90",
            "mouse 90 0", "wait 1", "status")));
        Assert.True(Vector(p[0]["aim"])[1] > 0);
        // After 120 quiet waits the kick has settled: the aim is straight along z and the gun at
        // its hip pose (0.30, -0.20, 0.50); -0.00 is rewritten because a small negative rounds to
        // it.
        Assert.Equal(("(0.00, 0.00, 1.00)", "(0.30, -0.20, 0.50)"), (p[1]["aim"].Replace("-0.00", "0.00"), p[1]["gun"]));
        Assert.NotEqual("(0.30, -0.20, 0.50)", p[2]["gun"]);
        // Walking moves the gun off the hip pose, and sprinting draws it back to z below 0.46.
        Assert.True(p[3]["state"] == "Sprinting" && Vector(p[3]["gun"])[2] < 0.46f);
        Assert.Equal("(1.00, 0.00, 0.00)", p[4]["aim"]);
        // (0.50, -0.20, -0.30) is the hip pose turned 90 degrees about y, so one wait after a
        // 90-degree turn the gun must not yet have turned fully with the view.
        Assert.NotEqual("(0.50, -0.20, -0.30)", p[4]["gun"]);
    }
}

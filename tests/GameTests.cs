/*
 * Drives the game as a player at the console would: each test calls Program.Start to begin at the
 * title, sends commands through Program.Do, and checks the returned screen text or fields of
 * components found with FindObjectOfType. Start replaces the scene's objects but not static state,
 * so values such as Player.stage, Time.timeScale, Engine.quit and the game clock carry from one
 * test to the next, and Engine.quit is set back by hand. Best times go to record.ini beside the
 * test binary, which the tests create, read and delete.
 */
using System.IO;
using System.Linq;
using UnityChan;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Characters.ThirdPerson;
using Xunit;
using Object = UnityEngine.Object;

// The game keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
	static readonly string record = Path.Combine(System.AppContext.BaseDirectory, "record.ini");

	/// <summary>
	/// Starts at the title and picks a stage. The stage is zero-based, so 2 clicks Stage3. Every
	/// command runs, and the screen after the last one is returned, or null when there are no
	/// commands.
	/// </summary>
	static string Play(int stage, params string[] commands) {
		Program.Start();
		Program.Do("click StartButton");
		Program.Do("click Stage" + (stage + 1));
		return commands.Select(Program.Do).ToList().LastOrDefault();
	}

	static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

	[Fact]
	public void TimeIsMinutesSecondsAndHundredths() {
		// 8347 is taken as hundredths of a second: 83.47 s is 1 minute, 23 seconds and 47
		// hundredths.
		Assert.Equal("01:23:47", Player.GetTimeString(8347));
	}

	[Fact]
	public void TitleRocksTheLogoWalksAndQuits() {
		Program.Start();
		Program.Do("wait 1");
		Assert.NotEqual(1, Find<TitleLogo>().tr.localScale.x);
		Assert.Equal("Walking@loop", Find<Animator>().state);
		Assert.Equal("quit", Program.Do("click QuitButton"));
		// Engine.quit is static, and while it is set Do runs no frames and answers "quit", so
		// later tests need it cleared.
		Engine.quit = false;
	}

	[Fact]
	public void StageSelectSetsTheStageAndGoesBack() {
		Program.Start();
		Program.Do("click StartButton");
		Assert.StartsWith("scene test", Program.Do("click Stage3"));
		// The stage index is zero-based, so Stage3 gives 2.
		Assert.Equal(2, Player.stage);
		Program.Start();
		Program.Do("click StartButton");
		Assert.StartsWith("scene title", Program.Do("click Back"));
	}

	[Fact]
	public void LicenceReturnsToTheTitleOnAClick() {
		Program.Start();
		Assert.StartsWith("scene license", Program.Do("click LicenseButton"));
		Assert.StartsWith("scene title", Program.Do("mouse"));
	}

	[Fact]
	public void RecordsShowTheFileAndWritingKeepsTheRest() {
		// An unrelated section is written first, to check that saving keeps it at the top of the
		// file.
		File.WriteAllText(record, "[Other]\nst0=1\n");
		Player.SetHiscore(0, 8347);
		Player.SetHiscore(2, 6000);
		Player.SetHiscore(1, 6);
		Player.SetHiscore(1, 5);
		Program.Start();
		Assert.Contains("st1: 01:23:47\nst2: 00:00:05\nst3: 01:00:00", Program.Do("click HiScoreButton"));
		Assert.StartsWith("[Other]\nst0=1\n", File.ReadAllText(record));
		Assert.StartsWith("scene title", Program.Do("click Back"));
		// With the file gone, stage 1 shows 60:00:00, the value for no record.
		File.Delete(record);
		Assert.Contains("st1: 60:00:00", Program.Do("click HiScoreButton"));
	}

	[Theory]
	[InlineData(4999, true)]
	[InlineData(5000, false)]
	public void ClearSavesOnlyALowerTime(int score, bool newRecord) {
		// Deleting the file first makes the 5000 written below the only record for stage 1.
		File.Delete(record);
		Player.SetHiscore(0, 5000);
		(Player.stage, Player.score) = (0, score);
		Program.Start();
		// The clear scene is entered directly, with stage and time set beforehand; LoadScene only
		// marks it, and "wait 0" builds it and runs its first frame.
		SceneManager.LoadScene("clear");
		var screen = Program.Do("wait 0");
		Assert.Equal(newRecord, screen.Contains("New Record!"));
		Assert.Equal(newRecord ? 4999 : 5000, Player.GetHiscore(0));
		// Copies keep the prefab's name, so the objects line counts sixty objects named coin.
		Assert.Contains("coin 60", screen);
		Assert.Equal(("Salute", "smile2@sd_hmd"), (Find<Animator>().state, Find<FaceUpdate>().face));
		// A click right after arriving keeps the clear scene; one second later, a click leads to
		// the title.
		Assert.StartsWith("scene clear", Program.Do("mouse"));
		Program.Do("wait 1");
		Assert.StartsWith("scene title", Program.Do("mouse"));
	}

	[Fact]
	public void MazeIsBuiltFromTheStageMap() {
		var screen = Play(2, "wait 1");
		Assert.Contains("coin 5, trap1 1, trap2 2, trap3 1, trap4 2", screen);
		// Counts the 2 entries in the map text; each such cell adds the cube's eight corners to
		// the combined mesh.
		var walls = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Maps", "stage3.json")).Split(',', '[', '\n').Count(s => s.Trim() == "2");
		var maze = Find<maze>();
		var mesh = maze.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(walls * 8, mesh.vertices.Length);
		Assert.Same(mesh, maze.GetComponent<MeshCollider>().sharedMesh);
		Assert.Equal(new Vector3(-1.5f, 0, -1.5f), mesh.vertices[0]);
		// The cube template is not in the scene, so it must not appear among the objects.
		Assert.DoesNotContain("cube", screen);
		Assert.Equal("cmat2", maze.GetComponent<MeshRenderer>().sharedMaterial.name);
		Assert.Equal("lastSky", RenderSettings.skybox.name);
		Assert.True(maze.cmat2.colors.ContainsKey("_EmissionColor") && RenderSettings.skybox.colors.ContainsKey("_Tint"));
	}

	[Fact]
	public void CoinsCountAndTheFifthStopsTheClock() {
		var screen = Play(0, "touch Coin");
		Assert.Contains("coins: 1枚", screen);
		Assert.Contains("coin 4", screen);
		Assert.True(Find<Player>().GetComponent<AudioSource>().isPlaying);
		// Play restarts the game; the clock is read after five coins and must still show the same
		// time one second later.
		screen = Play(0, "wait 1", "touch Coin", "touch Coin", "touch Coin", "touch Coin", "touch Coin");
		var time = screen.Split('\n').Single(l => l.StartsWith("time: "));
		Assert.Matches(@"^time: 00:01:\d\d$", time);
		Assert.Contains("coins: 5枚", screen);
		Assert.Contains(time, Program.Do("wait 1"));
	}

	[Fact]
	public void TrapsThrowAndKnockThePlayerBack() {
		Play(2, "touch Trap2");
		var player = Find<Player>();
		Assert.Equal(8, player.GetComponent<Rigidbody>().velocity.y);
		Assert.False(player.GetComponent<ThirdPersonUserControl>().controlled);
		Program.Do("touch Trap4");
		Assert.True(player.hipCollider.enabled && !player.GetComponent<CapsuleCollider>().enabled);
		// Escape pauses with timeScale 0, so frames pass with zero deltaTime and the player stays
		// put until the game is resumed.
		Program.Do("key Escape");
		var at = player.transform.position;
		Program.Do("wait 1");
		Assert.Equal(at, player.transform.position);
		Program.Do("gui ゲームに戻る");
		Assert.NotEqual(at, player.transform.position);
		Program.Do("wait 2");
		Assert.True(!player.hipCollider.enabled && player.GetComponent<CapsuleCollider>().enabled);
	}

	[Fact]
	public void RestingTrapIsIgnored() {
		Play(2, "touch Trap3");
		var face = Find<FaceUpdate>();
		Assert.Equal("damaged@sd_hmd", face.face);
		Assert.True(Find<Trap3>().GetComponent<ParticleSystem>().isPlaying);
		face.face = null;
		// The trap ignores a touch about 9.5 seconds after hitting, but responds again after one
		// more second.
		Program.Do("wait 9.5");
		Program.Do("touch Trap3");
		Assert.Null(face.face);
		Program.Do("wait 1");
		Program.Do("touch Trap3");
		Assert.Equal("damaged@sd_hmd", face.face);
	}

	[Fact]
	public void PauseMenuGoesBackToTheTitle() {
		var screen = Play(0, "key Escape");
		Assert.Contains("gui: [ゲームに戻る]", screen);
		Assert.Equal(0, Time.timeScale);
		Assert.DoesNotContain("gui:", Program.Do("gui ゲームに戻る"));
		Assert.Equal(1, Time.timeScale);
		Program.Do("key Escape");
		Assert.Contains("gui: タイトルに戻ってもいいですか？", Program.Do("gui タイトルに戻る"));
		Assert.DoesNotContain("gui:", Program.Do("gui いいえ"));
		Program.Do("key Escape");
		Program.Do("gui タイトルに戻る");
		Assert.StartsWith("scene title", Program.Do("gui はい"));
		// Returning to the title must also end the pause, since timeScale is static and would
		// otherwise freeze later tests.
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void DisplayLinesStayInTheInfoWindowTheirOwnTime() {
		Assert.Contains("info: ユニティちゃん / コインみっけ！", Play(0, "touch Coin"));
		Program.Do("wait 2");
		Assert.Contains("info: あと3枚！", Program.Do("touch Coin"));
		// The second line is still shown 1.5 seconds later and is gone a second after that.
		Assert.Contains("info: あと3枚！", Program.Do("wait 1.5"));
		Assert.DoesNotContain("info:", Program.Do("wait 1"));
	}

	[Fact]
	public void FifthCoinClearsTheStage() {
		var screen = Play(2, "touch Coin", "touch Coin", "touch Coin", "touch Coin", "touch Coin", "wait 3");
		Assert.StartsWith("scene clear", screen);
		Assert.Contains("score: " + Player.GetTimeString(Player.score), screen);
		Assert.Equal("pmat2", Find<ClearScript>().planeRenderer.sharedMaterial.name);
		Assert.Equal("lastSky", RenderSettings.skybox.name);
		// Clearing may have written a record, which later tests must not see.
		File.Delete(record);
	}

	[Theory]
	[InlineData(null, "実行するスクリプトがありません。")]
	[InlineData("\t>[ユニティちゃん\n", "1行目の表示文タグが閉じられていません。")]
	[InlineData("x = = 1", "Luaコンパイルエラー")]
	[InlineData("function ___gameloop() error('boom') end", "実行時エラー")]
	public void ScriptErrorsAreShownAndStopTheLoop(string script, string error) {
		// The script goes into Resources/Lua/broken, where Resources.LoadAll finds it as a.txt;
		// with no script the folder is absent and nothing is found.
		var dir = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Lua", "broken");
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		if (script != null) {
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "a.txt"), script);
		}
		// A scene made only of a ScriptManager, so nothing else runs while the error is checked.
		Engine.scenes["broken"] = () => new[] { new GameObject("lua", typeof(ScriptManager)) };
		SceneManager.LoadScene("broken");
		Assert.Contains(error, Program.Do("wait 0"));
		Assert.Equal(ScriptManager.ScriptingMode.ERROR, Find<ScriptManager>().GetScriptingMode());
	}
}

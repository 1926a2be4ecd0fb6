// The start: it plays the host's part that Unity plays for the game. It makes each scene's objects
// (the art is blank placeholders), runs the frames and passes typed input on; src/ does the rest.
using System;
using System.IO;
using System.Linq;
using UnityChan;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;
using Object = UnityEngine.Object;

public static class Program {
	/// <summary>
	/// Prints the first screen, then answers each typed line with the screen that follows it; the
	/// loop ends at end of input or once the game has asked to quit.
	/// </summary>
	public static void Main() {
		Console.WriteLine(Start());
		string line;
		while (!Engine.quit && (line = Console.ReadLine()) != null) {
			Console.WriteLine(Do(line));
		}
	}

	/// <summary>
	/// Registers every scene maker and asks for the title. The load only takes effect at the end of
	/// a frame, so the two frames of "wait 0" first build the title and call Awake, then run Start
	/// and Update. Calling this again, as the tests do, throws the current scene away and starts
	/// over at the title.
	/// </summary>
	public static string Start() {
		Engine.scenes["title"] = Title;
		Engine.scenes["roundselect"] = () => new[] { Add<RoundSelect>("roundselect").gameObject };
		Engine.scenes["license"] = () => new[] { Add<LicenseScript>("license").gameObject };
		Engine.scenes["hiscore"] = Hiscore;
		Engine.scenes["test"] = Test;
		Engine.scenes["clear"] = Clear;
		SceneManager.LoadScene("title");
		return Do("wait 0");
	}

	// Runs one command's frame and one more, so that a scene it loads has started, and tells what the
	// screen shows.
	public static string Do(string line) {
		// Splits at the first space only, so an argument keeps its spaces: "gui タイトルに戻る" gives the
		// command "gui" and the whole caption. An empty line gives the command "", which falls to
		// the help text.
		var word = line.Trim().Split(' ', 2);
		var arg = word.Length > 1 ? word[1] : "";
		int frames = 2;
		switch (word[0]) {
		case "click":
			// Takes the first active behaviour whose own class declares a public parameterless
			// method of that name; a method it only inherits does not count. For example, "click
			// Stage3" looks for a method named Stage3.
			var target = Object.FindObjectsOfType<MonoBehaviour>()
				.FirstOrDefault(b => b.GetType().GetMethod(arg, Type.EmptyTypes)?.DeclaringType == b.GetType());
			if (target == null) return "no button " + arg;
			// The message goes to every behaviour on the target's object, not only to the one that
			// was found.
			target.SendMessage(arg);
			break;
		// The three inputs are cleared at the end of the first frame, so each counts as pressed
		// for exactly one frame.
		case "mouse": Input.mouseButton = true; break;
		case "key": Input.keyUp = Enum.Parse<KeyCode>(arg); break;
		case "gui": GUI.pressed = arg; break;
		case "touch":
			var player = Object.FindObjectOfType<Player>();
			// The nearest active collider carrying the tag is chosen, however far away it is. With
			// no player in the scene the search is skipped, and the answer is the same as for a
			// missing tag.
			var other = player == null ? null : Object.FindObjectsOfType<Collider>().Where(c => c.tag == arg)
				.OrderBy(c => Vector3.Distance(c.transform.position, player.transform.position)).FirstOrDefault();
			if (other == null) return "nothing tagged " + arg;
			player.SendMessage("OnTriggerEnter", other);
			break;
		// Seconds become frames at 0.02 s each, never fewer than the usual two: "wait 1" runs 50
		// frames, "wait 1.5" runs 75 and "wait 0" runs 2. The number is read in the invariant
		// culture, so a dot is the decimal mark; text that is not a number throws.
		case "wait": frames = Math.Max(2, (int)Math.Round(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / Engine.frameTime)); break;
		default: return "words: click NAME, mouse, key KEY, gui CAPTION, touch TAG, wait SECONDS";
		}
		// Stops early once the game quits, so no frame runs after Application.Quit.
		for (int i = 0; i < frames && !Engine.quit; i++) {
			Engine.Frame();
		}
		return Show();
	}

	/// <summary>
	/// Gives one line for the scene, one per active Text as "name: text", and one per non-empty GUI
	/// draw, then counts of active objects by name, e.g. "objects: coin 5, trap1 1". Line breaks
	/// inside a text appear as " / ".
	/// </summary>
	static string Show() {
		if (Engine.quit) return "quit";
		var lines = new[] { "scene " + SceneManager.GetActiveScene().name }
			.Concat(Object.FindObjectsOfType<Text>().Select(t => t.gameObject.name + ": " + t.text.Replace("\n", " / ")))
			.Concat(GUI.drawn.Where(s => s != "").Select(s => "gui: " + s.Replace("\n", " / ")))
			.Append("objects: " + string.Join(", ", Engine.objects.Where(g => g.activeSelf).GroupBy(g => g.name).Select(g => g.Key + " " + g.Count())));
		return string.Join("\n", lines) + "\n";
	}

	/// <summary>
	/// The listed components are added first and T is added last, so GetComponent for a listed type
	/// finds the listed one.
	/// </summary>
	static T Add<T>(string name, params Type[] components) where T : Component =>
		new GameObject(name, components).AddComponent<T>();

	static Material Mat(string name) => new Material { name = name };

	/// <summary>
	/// Apart from the plane, the prefabs made here are not returned by the scene makers, so they
	/// stay out of the engine's object list. They never get Awake, Start or Update, searches do not
	/// find them and they are not shown; they only serve as templates to copy.
	/// </summary>
	static GameObject Prefab(string name, string tag, Material material, params Type[] components) {
		var g = new GameObject(name, components.Append(typeof(MeshRenderer)).ToArray()) { tag = tag };
		g.GetComponent<MeshRenderer>().sharedMaterial = material;
		return g;
	}

	static GameObject[] Title() {
		var title = Add<TitleScript>("unitychan", typeof(Animator));
		title.anim = title.GetComponent<Animator>();
		var logo = Add<TitleLogo>("logo");
		logo.tr = logo.transform;
		return new[] { title.gameObject, logo.gameObject };
	}

	static GameObject[] Hiscore() {
		var texts = new[] { "st1", "st2", "st3" }.Select(n => Add<Text>(n)).ToArray();
		var hiscore = Add<HiscoreScript>("hiscore");
		(hiscore.st1, hiscore.st2, hiscore.st3) = (texts[0], texts[1], texts[2]);
		return texts.Select(t => t.gameObject).Append(hiscore.gameObject).ToArray();
	}

	static GameObject[] Test() {
		RenderSettings.skybox = Mat("sky");
		var plane = Prefab("plane", "Untagged", Mat("pmat0"));
		var m = Add<maze>("maze", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
		m.GetComponent<MeshRenderer>().sharedMaterial = Mat("cmat0");
		// Reads the three stage maps from Maps beside the executable; a missing file throws and
		// the scene is not built.
		m.jsonTexts = Enumerable.Range(1, 3)
			.Select(i => new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Maps", "stage" + i + ".json")))).ToArray();
		(m.plane, m.cmat1, m.cmat2, m.pmat1, m.pmat2, m.lastSky) = (plane, Mat("cmat1"), Mat("cmat2"), Mat("pmat1"), Mat("pmat2"), Mat("lastSky"));
		m.coin = Prefab("coin", "Coin", Mat("coin"), typeof(Coin), typeof(BoxCollider));
		m.cube = new GameObject("cube", typeof(MeshFilter));
		m.cube.transform.localScale = new Vector3(3, 3, 3);
		// These are the eight corners of a unit cube around the origin, with each bit of i picking
		// one axis: i = 5 (binary 101) gives (0.5, -0.5, 0.5). Scaled by 3, the cube stands for
		// one block of 3 units.
		m.cube.GetComponent<MeshFilter>().sharedMesh = new Mesh {
			vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)).ToArray() };
		m.trap1 = Prefab("trap1", "Untagged", Mat("trap1"), typeof(Trap1));
		m.trap2 = Prefab("trap2", "Trap2", Mat("trap2"), typeof(Trap2), typeof(AudioSource), typeof(BoxCollider));
		m.trap3 = Prefab("trap3", "Trap3", Mat("trap3"), typeof(Trap3), typeof(AudioSource), typeof(ParticleSystem), typeof(BoxCollider));
		m.trap4 = Prefab("trap4", "Trap4", m.cmat2, typeof(Trap4), typeof(AudioSource), typeof(BoxCollider));

		var texts = new[] { "info", "time", "coins" }.Select(n => Add<Text>(n)).ToArray();
		var player = Add<Player>("unitychan", typeof(ScriptManager), typeof(Rigidbody), typeof(ThirdPersonUserControl), typeof(Animator),
			typeof(FaceUpdate), typeof(AudioSource), typeof(CapsuleCollider), typeof(BoxCollider));
		player.transform.position = new Vector3(3, 0, -3);
		(player.infoWindow, player.timeText, player.coinText) = (texts[0].gameObject, texts[1], texts[2]);
		(player.hipCollider, player.plainRenderer, player.font) = (player.GetComponent<BoxCollider>(), plane.GetComponent<MeshRenderer>(), new Font());
		// The hip collider starts switched off while the capsule collider stays on.
		player.hipCollider.enabled = false;
		player.GetComponent<ScriptManager>().font = player.font;
		// Only the "button" and "box" styles exist, so asking the skin for any other style throws
		// KeyNotFoundException.
		player.buttonSkin = new GUISkin { styles = { ["button"] = new GUIStyle(), ["box"] = new GUIStyle() } };
		// Awake runs on these objects in this order when the scene is loaded.
		return new[] { plane, m.gameObject, player.gameObject }.Concat(texts.Select(t => t.gameObject)).ToArray();
	}

	static GameObject[] Clear() {
		RenderSettings.skybox = Mat("sky");
		var plane = Prefab("plane", "Untagged", Mat("pmat0"));
		var clear = Add<ClearScript>("unitychan", typeof(Animator), typeof(FaceUpdate));
		clear.clearCoin = Prefab("coin", "Untagged", Mat("coin"), typeof(Rigidbody));
		clear.scoreText = Add<Text>("score");
		(clear.planeRenderer, clear.lastSky) = (plane.GetComponent<MeshRenderer>(), Mat("lastSky"));
		return new[] { plane, clear.gameObject, clear.scoreText.gameObject };
	}
}

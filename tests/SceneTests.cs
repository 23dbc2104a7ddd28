/*
 * Drives the scene components by sending FixedUpdate, Update and LateUpdate through
 * GameObject.SendMessage, and by calling WindowLayout.Export directly. The assembly attribute
 * turns off parallel runs for every test class, because the tests share static state such as
 * Application.platform, Time.deltaTime and AndroidJavaObject.calls. The ball test follows one
 * object from below ground to above it over several frames. The UV test checks wrapping and
 * stopping on one LateUpdate. The export tests check the numbers and asset groups written onto
 * WindowLayout.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Jobs 9 to 11: the scene components, played through the engine stand-in's frame calls.
public class SceneTests
{
	[Fact]
	public void BallSquashesBelowGroundAndSwitchesTheModifierOffAFrameAfterLeavingIt()
	{
		GameObject go = new GameObject("Ball");
		MegaStretch stretch = go.AddComponent<MegaStretch>();
		MegaModifyObject modifier = go.AddComponent<MegaModifyObject>();
		BallBounce ball = go.AddComponent<BallBounce>();
		ball.ground = 0f;
		// A ball height of -2 is below the ground at 0.
		ball.py = -2f;

		go.SendMessage("FixedUpdate");
		// Below ground, one FixedUpdate turns the velocity upward.
		Assert.True(ball.vel > 0f, "the spring pushes a ball below ground back up");
		ball.py = -0.5f;
		go.SendMessage("Update");
		// While below ground, the stretch amount is the depth, -0.5 - 0 = -0.5, and the object is
		// held at ground height.
		Assert.Equal(-0.5f, stretch.amount);
		Assert.Equal(0f, go.transform.position.y);
		Assert.True(modifier.enabled);

		ball.py = 2f;
		// With zero velocity above ground, one step adds only gravity: -9.81 times fixedDeltaTime.
		ball.vel = 0f;
		go.SendMessage("FixedUpdate");
		Assert.Equal(-9.81f * Time.fixedDeltaTime, ball.vel, 0.0001f);
		go.SendMessage("Update");
		// On the first Update above ground, the squash clears but the modifier stays on. The
		// object follows the ball height.
		Assert.Equal(0f, stretch.amount);
		Assert.True(modifier.enabled);
		Assert.Equal(ball.py, go.transform.position.y);
		go.SendMessage("Update");
		// The modifier switches off only on the second Update above ground.
		Assert.False(modifier.enabled);
	}

	[Fact]
	public void UVOffsetsWrapKeepAZeroAxisAndStopAtAMissingProperty()
	{
		GameObject go = new GameObject("Water");
		Material material = new Material();
		material.SetTextureOffset("_MainTex", new Vector2(0f, 0.3f));
		material.SetTextureOffset("_Detail", new Vector2(0.1f, 0.1f));
		go.AddComponent<Renderer>().material = material;
		TextureUVAnimation animation = go.AddComponent<TextureUVAnimation>();
		TextureUVAnimation.UVAnimation scroll = new TextureUVAnimation.UVAnimation();
		scroll.propNames = new string[] { "_MainTex" };
		// With deltaTime 1, x moves by 0 + 2.75 = 2.75 and wraps to 0.75. A zero yFactor leaves y
		// at 0.3.
		scroll.xFactor = 2.75f;
		TextureUVAnimation.UVAnimation broken = new TextureUVAnimation.UVAnimation();
		// "_Missing" comes first, so this animation stops there and "_Detail" keeps 0.1 despite
		// its factor.
		broken.propNames = new string[] { "_Missing", "_Detail" };
		broken.xFactor = 0.5f;
		broken.yFactor = 0.5f;
		animation.anims = new TextureUVAnimation.UVAnimation[] { scroll, broken };
		Time.deltaTime = 1f;

		go.SendMessage("LateUpdate");

		Assert.Equal(0.75f, material.GetTextureOffset("_MainTex").x);
		Assert.Equal(0.3f, material.GetTextureOffset("_MainTex").y);
		Assert.Equal(0.1f, material.GetTextureOffset("_Detail").x);
		// A missing property is not created on the material.
		Assert.False(material.HasProperty("_Missing"));
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	[Fact]
	public void ExportStoresScreenFractionsColliderSizeBitsAndGroupsAssets()
	{
		GameObject window = new GameObject("Window");
		window.transform.position = new Vector3(640f, 180f, 0f);
		WindowLayout layout = window.AddComponent<WindowLayout>();
		layout.extrude = WindowLayout.Extrude.Horizontal;
		layout.moveClose = true;
		// The collider size is truncated to 320 and 180, and ratio comes from those whole numbers.
		Child(window, "WindowBackground").AddComponent<BoxCollider>().size = new Vector3(320.9f, 180.2f, 0f);
		UIAtlas common = new GameObject("Common").AddComponent<UIAtlas>();
		UIFont font = new GameObject("Font").AddComponent<UIFont>();
		UISprite first = Child(window, "icon").AddComponent<UISprite>();
		first.atlas = common;
		GameObject hidden = Child(window, "hidden");
		hidden.SetActive(false);
		// A sprite under an inactive child still joins the Common group, which gives that group
		// two sprites.
		Child(hidden, "frame").AddComponent<UISprite>().atlas = common;
		// A second atlas forms its own group after Common.
		Child(window, "logo").AddComponent<UISprite>().atlas = new GameObject("Logo").AddComponent<UIAtlas>();
		UILabel label = Child(window, "title").AddComponent<UILabel>();
		label.font = font;

		layout.Export();

		Assert.Equal(0.5f, layout.x);
		Assert.Equal(0.25f, layout.y);
		Assert.Equal(320, layout.width);
		Assert.Equal(180, layout.height);
		Assert.Equal(0.25f, layout.horizontal);
		Assert.Equal(0.25f, layout.vertical);
		Assert.Equal(320f / 180f, layout.ratio);
		// Horizontal with moveClose gives extrudeType 4 and property 1. Vertical without it gives
		// 1 and 0.
		Assert.Equal(4, layout.extrudeType);
		Assert.Equal(1, layout.property);
		Assert.Equal(2, layout.atlas.Count);
		Assert.Equal("Common", layout.atlas[0].name);
		Assert.Equal(2, layout.atlas[0].list.Count);
		Assert.Equal("Logo", layout.atlas[1].name);
		Assert.Equal("Font", layout.font[0].name);
		// Export clears the atlas and font references on the components it records.
		Assert.Null(first.atlas);
		Assert.Null(label.font);

		layout.extrude = WindowLayout.Extrude.Vertical;
		layout.moveClose = false;
		// A second Export, run after the first cleared the references, still gives the same groups
		// with no duplicates.
		layout.Export();

		Assert.Equal(1, layout.extrudeType);
		Assert.Equal(0, layout.property);
		Assert.Equal(2, layout.atlas.Count);
		Assert.Equal("Common", layout.atlas[0].name);
		Assert.Equal(2, layout.atlas[0].list.Count);
		Assert.Equal("Font", layout.font[0].name);
	}

	[Fact]
	public void ExportWithoutABackgroundColliderWritesNothing()
	{
		GameObject window = new GameObject("Window");
		window.transform.position = new Vector3(640f, 360f, 0f);
		WindowLayout layout = window.AddComponent<WindowLayout>();
		// The background has no BoxCollider, so Export leaves x and width at 0.
		Child(window, "WindowBackground");

		layout.Export();

		Assert.Equal(0f, layout.x);
		Assert.Equal(0, layout.width);
	}
}

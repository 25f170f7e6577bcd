/*
 * Tests the main menu's settings, name entry, sharing and achievements. Application.Quit followed
 * by a new Start relaunches the game on the same data folder, so checks after the relaunch read
 * what was kept in PlayerPrefs. Printed captures console output around an action and restores it
 * in a finally, even when the action throws.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu's own jobs: settings, the player's name, sharing and achievements.</summary>
public class MenuTests : GameTest
{
	static float Alpha(string name) { return Named(name).GetComponent<Image>().color.a; }

	static string Printed(System.Action action)
	{
		System.IO.TextWriter before = System.Console.Out;
		System.IO.StringWriter output = new System.IO.StringWriter();
		System.Console.SetOut(output);
		try { action(); }
		finally { System.Console.SetOut(before); }
		return output.ToString();
	}

	[Fact]
	public void SettingsAreKeptForTheNextStartAndSteerTheRace()
	{
		Start();
		Press("Main.OnSettings");
		// Control 2, graphics 0 and slider 1 at 0.5 are chosen. After OnSensitivty 1, slider 2
		// also reads 0.5.
		Press("Main.OnControll", "2");
		Press("Main.OnGraphics", "0");
		Named("Slider1").GetComponent<Slider>().value = 0.5f;
		Press("Main.OnSensitivty", "1");
		Assert.Equal(0.5f, Named("Slider2").GetComponent<Slider>().value);
		Press("Main.Back");
		Assert.True(Named("MainMenu").activeSelf);
		Application.Quit();

		Start();
		Press("Main.OnRateDecline");
		// After the relaunch, each chosen option's background has alpha 0.5 and each unchosen one
		// 0.
		Assert.Equal(0.5f, Alpha("TiltBack"));
		Assert.Equal(0, Alpha("ButtonBack"));
		Assert.Equal(0.5f, Alpha("HighBack"));
		Assert.Equal(0, QualitySettings.GetQualityLevel());
		Assert.Equal(0.5f, Named("Slider1").GetComponent<Slider>().value);
		Assert.Equal(0.5f, Named("Slider2").GetComponent<Slider>().value);

		Press("Main.OnSinglePlayer");
		Press("Main.OnLoadLevel", "1");
		Seconds(3.5f);
		Assert.False(Named("CarLeft").activeSelf);
		Assert.False(Named("JoyBack").activeSelf);
		Input.acceleration = new Vector3(0.2f, 0, 0);
		Frames(1);
		// With this sensitivity, a tilt of 0.2 gives a steering input of 0.3.
		Assert.Equal(0.3f, Main.mCar.InputAxis.x, 3);

		Press("Main.OnPause");
		Press("Main.OnGraphics", "1");
		// Lowering graphics from the pause menu turns off the directional light's shadows at once.
		Assert.Equal(LightShadows.None, Light.GetLights(LightType.Directional, 0)[0].shadows);
		Press("Main.OnControll", "0");
		Assert.Equal(0.5f, Alpha("LBack"));
		Assert.Equal(0, Alpha("HBack"));
	}

	[Fact]
	public void ANewNameOfLettersAndDigitsIsSavedAndShownButEnterNameIsIgnored()
	{
		Start();
		string first = TextOf("pName1");
		InputField field = Named("NameField").GetComponent<InputField>();
		// The placeholder "Enter Name" is ignored, so both the shown and the stored name stay
		// unchanged.
		field.text = "Enter Name";
		Press("Main.OnNamePress");
		Assert.True(Named("InputMenu").activeSelf);
		Press("Main.OnNameChange");
		Assert.Equal(first, TextOf("pName1"));
		Assert.Equal(first, PlayerPrefs.GetString("PlayerName"));

		// Only letters and digits: '^' splits the LAN messages.
		field.text = "Racer^7!";
		Press("Main.OnNameChange");
		Assert.Equal("Racer7", TextOf("pName1"));
		Assert.Equal("Racer7", TextOf("pName2"));
		Assert.True(Named("MainMenu").activeSelf);
		Application.Quit();

		Start();
		Assert.Equal("Racer7", TextOf("pName1"));
	}

	[Fact]
	public void ShareWritesThePictureAsAPngAndStartsTheShareIntent()
	{
		Start();
		string output = Printed(() => { Press("Main.OnShare"); Frames(1); });
		// The picture is written as Share.png in the share folder under Data. It must decode to
		// Main.ShareImage's size.
		byte[] png = System.IO.File.ReadAllBytes(System.IO.Path.Combine(Data, "ClashMetalShare", "Share.png"));
		Texture2D picture = new Texture2D(1, 1);
		Assert.True(picture.LoadImage(png));
		Assert.Equal(Main.ShareImage.width, picture.width);
		Assert.Equal(Main.ShareImage.height, picture.height);
		Assert.Contains("startActivity(android.content.Intent)", output);
	}

	[Fact]
	public void AnAchievementIsReportedOnceAndTheViewOpensAtMostOnceInThreeSeconds()
	{
		Start();
		string output = Printed(() =>
		{
			Main.UnlockAchievement("CgkWin");
			Main.UnlockAchievement("CgkWin");
			Press("Main.OnShowAcheivements");
			Press("Main.OnShowAcheivements");
		});
		// The second unlock of the same achievement is not reported again, and the second view
		// press within three seconds is not shown.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "achievement CgkWin"));
		Assert.Equal(1, PlayerPrefs.GetInt("CgkWin"));
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "achievements shown"));

		// After 3.1 seconds the view opens again.
		Seconds(3.1f);
		Assert.Contains("achievements shown", Printed(() => Press("Main.OnShowAcheivements")));
	}
}

/*
 * Checks first-launch setup and the second launch: a generated name is saved and shown, quality is
 * set to 1, and the main menu opens.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void FirstStartNamesAndSavesThePlayerAndTheSecondShowsTheRatePopUp()
	{
		Start();
		string name = PlayerPrefs.GetString("PlayerName");
		Assert.Matches("^Player[0-9]+$", name);
		Assert.Equal(1, PlayerPrefs.GetInt("mQuality"));
		Assert.Equal(name, TextOf("pName1"));
		Assert.Equal(name, TextOf("pName2"));
		Assert.True(Named("MainMenu").activeSelf);
		Assert.Equal(26, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
		Application.Quit();

		// After a quit, the next start keeps the name and shows the rate pop-up instead of the
		// menu.
		Start();
		Assert.Equal(name, TextOf("pName1"));
		Assert.True(Named("PopUpRate").activeSelf);
		Assert.False(Named("MainMenu").activeSelf);
	}
}

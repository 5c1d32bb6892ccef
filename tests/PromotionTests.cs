/*
 * Checks the in-game promotion panel and the 120x52 banner. Each test sends "igp", "banner",
 * "pause" or "wait" commands and reads back the shown game name, video file and logged store link.
 * Shown returns null while a panel is hidden.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PromotionTests : SceneTest
{
	static string Shown(Component promotion, string field)
	{
		return Host.Get<RectTransform>(promotion, "IGPPanel").gameObject.activeSelf ? Host.Get<Text>(promotion, field).text : null;
	}

	[Fact]
	public void Panel_ShowsARandomGameButNeverThisOne()
	{
		// Thirty random shows never pick Example Game 3.
		for (int i = 0; i < 30; i++)
		{
			Host.Do("igp show");
			Assert.NotEqual("Example Game 3", Shown(IGPController.instance, "gameNameText"));
		}
		string name = Shown(IGPController.instance, "gameNameText");
		Assert.Equal("Play " + name + " for free!", Shown(IGPController.instance, "promotionText"));
		// The video name comes from the game name, so "Example Game 2" gives "example_game_2.mp4".
		Assert.Equal(name.Replace(' ', '_').ToLower() + ".mp4", Host.Get<MediaPlayerCtrl>(IGPController.instance, "videoManager").m_strFileName);
	}

	[Fact]
	public void Panel_ForcedGame_NextSkipsThisGameAndWraps_StoreOpensWithTheIgpReferrer()
	{
		Host.Set(IGPController.instance, "promotionID", PromoGameID.Game2);
		Host.Do("igp show");
		Assert.Equal("Example Game 2", Shown(IGPController.instance, "gameNameText"));
		string names = "";
		for (int i = 0; i < 3; i++)
		{
			Host.Do("igp next");
			names += Shown(IGPController.instance, "gameNameText") + ";";
		}
		// Next from Game 2 skips Game 3 and wraps from 5 back to 1.
		Assert.Equal("Example Game 4;Example Game 5;Example Game 1;", names);

		Host.Do("igp store");
		// The store link is for the game last shown, Game 1, with a percent-encoded referrer whose
		// medium is igp and whose content is that game's video.
		Assert.Contains("[OpenURL] https://play.google.com/store/apps/details?id=com.example.game1&referrer=utm_source%3DExample+Company%26utm_medium%3Digp%26utm_term%3DExample+Game%26utm_content%3Dexample_game_1.mp4%26utm_campaign%3DExample+Game+Android\n", Log);
		Assert.Equal("Example Game 2", Shown(IGPController.instance, "gameNameText"));
	}

	[Fact]
	public void Panel_Hides_ResumeReplaysTheVideoOnlyWhileShown()
	{
		ClearLog();
		// While the panel shows, pause logs the video playing again; once the panel is hidden, it
		// logs none.
		Host.Do("pause");
		Assert.Contains("[video] play example_game_", Log);
		Host.Do("igp hide");
		Assert.Null(Shown(IGPController.instance, "gameNameText"));
		ClearLog();
		Host.Do("pause");
		Assert.DoesNotContain("[video] play", Log);
	}

	[Fact]
	public void Banner_ShowsAGameOfTheTable_RotatesAfterTimeInterPlusOne()
	{
		IGPControl120x52 banner = IGPControl120x52.instance;
		string name = Shown(banner, "gameNameText");
		ConfigVideo120x52Data row = Host.Get<ConfigVideo120x52>(banner, "videoConfig").records.Single(r => r.gnameText == name);
		Assert.NotEqual(3, row.id);
		// The people count is formatted with group separators, and the icon and video come from
		// the same table row.
		Assert.Equal(row.numberPeople.ToString("N0"), Shown(banner, "numPeopleText"));
		Assert.Equal("game" + row.id, Host.Get<Image>(banner, "icon").sprite.name);
		Assert.Equal(row.videoUrl, Host.Get<MediaPlayerCtrl>(banner, "videoManager").m_strFileName);

		// The banner keeps its game through 10 seconds and changes at 11.
		Host.Do("wait 10");
		Assert.Equal(name, Shown(banner, "gameNameText"));
		Host.Do("wait 1");
		Assert.NotEqual(name, Shown(banner, "gameNameText"));
		// From video 5 the next rotation wraps to Game 1.
		Host.Set(banner, "videoID", 5);
		Host.Do("wait 11");
		Assert.Equal("Example Game 1", Shown(banner, "gameNameText"));
	}

	[Fact]
	public void Banner_StoreTapUsesTheBannerReferrer()
	{
		Host.Do("banner");
		Assert.Contains("%26utm_medium%3Digp_banner%26", Log);
		Assert.Contains("[Firebase] open_igp_banner", Log);
	}

	[Fact]
	public void Banner_AlternatesWithTheIronSourceBannerAfterTimeInterChangePlusOne()
	{
		// At 31 seconds the banner gives way to the ironSource banner, and it comes back 31
		// seconds later.
		Host.Do("wait 31");
		Assert.Null(Shown(IGPControl120x52.instance, "gameNameText"));
		Assert.Contains("[ironSource] display banner", Log);
		Host.Do("wait 31");
		Assert.NotNull(Shown(IGPControl120x52.instance, "gameNameText"));
		Assert.Contains("[ironSource] hide banner", Log);
	}

	[Fact]
	public void Banner_OneSurvivesSceneLoads_ItsCopyDestroysItself()
	{
		IGPControl120x52 banner = IGPControl120x52.instance;
		ClearLog();
		Host.Do("replay");
		Host.Do("yes");
		// The reload keeps the same banner and neither reloads its video nor initializes analytics
		// again.
		Assert.Same(banner, IGPControl120x52.instance);
		Assert.DoesNotContain("120x52.mp4", Log);
		Assert.DoesNotContain("[GameAnalytics] initialize", Log);
	}
}

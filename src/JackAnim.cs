/// <summary>
/// Animation identifiers numbered from 0; Max equals 18, the count before it.
/// </summary>
public enum JackAnim
{
	SpinL = 0,
	SpinR,
	Celebration,
	Intro,
	EndClockBoss,
	EndClock1,
	EndClock2,
	Damage1,
	Damage2,
	SpinForward,
	SpinBack,
	Turnning,
	Spin1,
	Spin2,
	TurnningMechSuitUp,
	OpeningMusic,
	turnningZcombo,
	spinMegaRamp,
	Max
}

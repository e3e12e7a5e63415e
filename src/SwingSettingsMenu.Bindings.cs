/*
 * Connects the settings menu to live game settings through a nested binding class that gives each
 * option a getter, a setter and sometimes a formatter for its label text. Getters and setters read
 * and write static members of other game classes directly, so a getter reports whatever that
 * member holds at the moment of the call, and a setter's value lands there at once. Settings
 * stored as fractions are shown as whole percents and divided by 100 on the way back. Settings
 * stored as whole numbers are rounded from the float a slider hands over. Formatters turn the
 * value passed to them into text.
 */
namespace Swing.UnityPort
{
    using UnityEngine;

    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        [System.Serializable]
        sealed partial class SettingsBindings
        {
            /// <summary>
            /// Shared instance for the menu; because every member reads or writes static state
            /// elsewhere, any other instance made with the public constructor behaves exactly the
            /// same.
            /// </summary>
            public static readonly SettingsBindings Instance = new SettingsBindings();

            public SettingsBindings()
            {
            }

            internal bool MusicOn()
            {
                return SwingMusic.On;
            }

            internal void SetMusicOn(bool v)
            {
                SwingMusic.On = v;
            }

            internal float MusicTrimDb()
            {
                return SwingMusic.TrimDb;
            }

            internal void SetMusicTrimDb(float v)
            {
                SwingMusic.TrimDb = v;
            }

            internal float MusicUnderTvDb()
            {
                return SwingMusic.UnderTvDb;
            }

            internal void SetMusicUnderTvDb(float v)
            {
                SwingMusic.UnderTvDb = v;
            }

            internal bool ShowSongNames()
            {
                return SwingMusic.ShowNames;
            }

            internal void SetShowSongNames(bool v)
            {
                SwingMusic.ShowNames = v;
            }

            /// <summary>
            /// Reports the listener volume as a whole percent. For example, a volume of 0.736
            /// becomes 73.6 and rounds to 74, so a round trip through the setter stores 0.74 and
            /// drops anything finer than one percent.
            /// </summary>
            internal float MasterVolume()
            {
                return Mathf.Round(AudioListener.volume * 100f);
            }

            internal void SetMasterVolume(float v)
            {
                // No clamping happens here: whatever number the caller passes is divided by 100
                // and written to the listener as it stands.
                AudioListener.volume = v / 100f;
            }

            internal string FormatPercent(float v)
            {
                // Appends the sign to the float's default text without rounding, so 74 shows as
                // "74%" but 73.5 keeps its decimal.
                return v + "%";
            }

            internal float MoralityRecord()
            {
                return SwingMorality.Record;
            }

            internal void SetMoralityRecord(float v)
            {
                // Goes through SetRecord rather than assigning Record directly, so any handling
                // that method does on the value applies to menu changes too.
                SwingMorality.SetRecord(v);
            }

            internal string FormatMorality(float v)
            {
                // Builds the standing name, then a signed whole number from the value scaled by
                // 100. For 0.25 it gives the standing for 0.25, then "  +25". For -0.4 the prefix
                // is only spaces and the minus comes from the number itself, giving "  -40". Zero
                // counts as non-negative and shows "+0".
                return SwingMorality.StandingOf(v) + (v >= 0f ? "  +" : "  ") + Mathf.RoundToInt(v * 100f);
            }

            internal string RecordButtonLabel()
            {
                // The label is rebuilt on every call, so the elapsed time it shows only advances
                // when the caller asks again while recording is on.
                return SwingPathRecorder.Recording ? "REC " + SwingSettingsMenu.Clock(SwingPathRecorder.Elapsed) + "  ·  STOP" : "START";
            }

            internal string OpenButtonLabel()
            {
                // A null LastFile selects the generic wording; otherwise the label carries the
                // length of the last recording in seconds, formatted by Clock.
                return SwingPathRecorder.LastFile != null ? "OPEN " + SwingSettingsMenu.Clock(SwingPathRecorder.LastSeconds) + " IN CAMERA" : "OPEN THE NEWEST IN CAMERA";
            }

            internal string ExportButtonLabel()
            {
                // The parentheses make the folder suffix follow both wordings, so it is shown
                // whether or not a last file exists.
                return (SwingPathRecorder.LastFile != null ? "EXPORT " + SwingSettingsMenu.Clock(SwingPathRecorder.LastSeconds) : "EXPORT THE NEWEST") + "  ·  ~/Movies/SWING";
            }

            internal bool CompassStripOn()
            {
                return SwingCompass.StripOn;
            }

            internal void SetCompassStripOn(bool v)
            {
                SwingCompass.StripOn = v;
            }

            internal float UiScale()
            {
                // Same scaling as the master volume: a scale of 1.25 reads as 125, and setting 90
                // stores 0.9.
                return Mathf.Round(SwingUI.Scale * 100f);
            }

            internal void SetUiScale(float v)
            {
                SwingUI.Scale = v / 100f;
            }

            internal string FormatUiScale(float v)
            {
                // The "0" format rounds to a whole number, so 99.6 displays as "100%".
                return v.ToString("0") + "%";
            }

            internal bool CompassLineOn()
            {
                return SwingCompass.LineOn;
            }

            internal void SetCompassLineOn(bool v)
            {
                SwingCompass.LineOn = v;
            }

            internal bool RadarShown()
            {
                return SwingRadar.Shown;
            }

            internal void SetRadarShown(bool v)
            {
                SwingRadar.Shown = v;
            }

            internal bool SpeedoShown()
            {
                return SwingRadar.SpeedoShown;
            }

            internal void SetSpeedoShown(bool v)
            {
                SwingRadar.SpeedoShown = v;
            }

            internal bool WheelNoirOn()
            {
                return SwingWheelNoir.On;
            }

            internal void SetWheelNoirOn(bool v)
            {
                SwingWheelNoir.On = v;
            }

            internal bool NoirMapOn()
            {
                // Unlike its neighbours, this option lives on the enclosing menu class itself
                // rather than on another system.
                return SwingSettingsMenu.NoirMap;
            }

            internal void SetNoirMapOn(bool v)
            {
                SwingSettingsMenu.NoirMap = v;
            }

            internal bool MarkerPlaces()
            {
                return SwingMarker.Places;
            }

            internal void SetMarkerPlaces(bool v)
            {
                SwingMarker.Places = v;
            }

            internal bool MarkerMinor()
            {
                return SwingMarker.Minor;
            }

            internal void SetMarkerMinor(bool v)
            {
                SwingMarker.Minor = v;
            }

            internal bool MarkerDistances()
            {
                return SwingMarker.Distances;
            }

            internal void SetMarkerDistances(bool v)
            {
                SwingMarker.Distances = v;
            }

            internal float MarkerRange()
            {
                // Stored and returned unscaled; only the formatter converts it into a distance
                // string through Metres.
                return SwingMarker.Range;
            }

            internal void SetMarkerRange(float v)
            {
                SwingMarker.Range = v;
            }

            internal string FormatMarkerRange(float v)
            {
                return SwingType.Metres(v);
            }

            internal bool GoalsShown()
            {
                return SwingGoals.Shown;
            }

            internal void SetGoalsShown(bool v)
            {
                SwingGoals.Shown = v;
            }

            internal bool MoralityShown()
            {
                return SwingMorality.Shown;
            }

            internal void SetMoralityShown(bool v)
            {
                SwingMorality.Shown = v;
            }

            internal bool ReticleShown()
            {
                return SwingReticle.Shown;
            }

            internal void SetReticleShown(bool v)
            {
                SwingReticle.Shown = v;
            }

            internal float ReticleSize()
            {
                // Stored as a fraction of the default size; 0.8 reads as 80 and setting 80 writes
                // 0.8 back.
                return Mathf.Round(SwingReticle.SizeK * 100f);
            }

            internal void SetReticleSize(float v)
            {
                SwingReticle.SizeK = v / 100f;
            }

            internal string FormatReticleSize(float v)
            {
                return v.ToString("0") + "%";
            }

            internal bool HudTips()
            {
                return SwingHud.Tips;
            }

            internal void SetHudTips(bool v)
            {
                SwingHud.Tips = v;
            }

            internal bool FlowCounter()
            {
                return SwingFlowHud.Counter;
            }

            internal void SetFlowCounter(bool v)
            {
                SwingFlowHud.Counter = v;
            }

            internal bool ImpactFlashShown()
            {
                return SwingImpactFlash.Shown;
            }

            internal void SetImpactFlashShown(bool v)
            {
                SwingImpactFlash.Shown = v;
            }

            internal string FormatRoundedPercent(float v)
            {
                // For values that are already percents; rounds before adding the sign, so 42.6
                // shows as "43%".
                return Mathf.Round(v) + "%";
            }

            internal bool BoatCamInvertX()
            {
                return SwingBoats.CamInvertX;
            }

            internal void SetBoatCamInvertX(bool v)
            {
                SwingBoats.CamInvertX = v;
            }

            internal bool IntroCutsceneOn()
            {
                return SwingIntroCutscene.On;
            }

            internal void SetIntroCutsceneOn(bool v)
            {
                SwingIntroCutscene.On = v;
            }

            internal bool HurtEachOther()
            {
                return SwingNet.HurtEachOther;
            }

            internal void SetHurtEachOther(bool v)
            {
                SwingNet.HurtEachOther = v;
            }

            internal bool ContinuousPhysics()
            {
                return SwingPlayerMotor.ContinuousPhysics;
            }

            internal void SetContinuousPhysics(bool v)
            {
                SwingPlayerMotor.ContinuousPhysics = v;
            }

            internal bool ClimbOn()
            {
                return SwingWebSystem.ClimbOn;
            }

            internal void SetClimbOn(bool v)
            {
                SwingWebSystem.ClimbOn = v;
            }

            internal float ClimbStyle()
            {
                // The stored style is a whole number; the float return lets a slider use it
                // directly.
                return SwingProceduralRig.ClimbStyle;
            }

            internal void SetClimbStyle(float v)
            {
                // Rounds the slider value to the nearest whole style, so 3.6 becomes 4.
                // Mathf.RoundToInt sends exact halves to the even neighbour, so 2.5 becomes 2, not
                // 3.
                SwingProceduralRig.ClimbStyle = Mathf.RoundToInt(v);
            }

            internal string FormatClimbStyle(float v)
            {
                // Checks thresholds from the top down on the value passed in. Anything below 2,
                // including 0 or a negative number, shows the first style, and anything from 6 up
                // shows the last, so a label exists for every input even outside the styles it
                // names.
                return v >= 6f ? "6 · smart, no tail" : v >= 5f ? "5 · smart" : v >= 4f ? "4 · rope climb" : v >= 3f ? "3 · tug, climb, ride" : v >= 2f ? "2 · hand over hand" : "1 · line only";
            }

            internal float ClosetStyle()
            {
                return SwingCharacterEditor.ClosetStyle;
            }

            internal void SetClosetStyle(float v)
            {
                SwingCharacterEditor.ClosetStyle = Mathf.RoundToInt(v);
            }

            internal string FormatClosetStyle(float v)
            {
                // Same descending checks as the climb label, with three styles; anything below 2
                // reads as the first.
                return v >= 3f ? "3 · a real closet" : v >= 2f ? "2 · rows of squares" : "1 · skin, outfit list, shirt color";
            }

            internal float DeliveryCount()
            {
                return SwingWorkTrucks.DeliveryCount;
            }

            internal void SetDeliveryCount(float v)
            {
                // Counts are rounded to whole vehicles before being stored; 2.4 becomes 2. No
                // lower or upper limit is applied here.
                SwingWorkTrucks.DeliveryCount = Mathf.RoundToInt(v);
            }

            internal float EngineCount()
            {
                return SwingWorkTrucks.EngineCount;
            }

            internal void SetEngineCount(float v)
            {
                SwingWorkTrucks.EngineCount = Mathf.RoundToInt(v);
            }

            internal float AmbulanceCount()
            {
                return SwingWorkTrucks.AmbulanceCount;
            }

            internal void SetAmbulanceCount(float v)
            {
                SwingWorkTrucks.AmbulanceCount = Mathf.RoundToInt(v);
            }

            internal float BulletCamMode()
            {
                return SwingBulletCam.Mode;
            }

            internal void SetBulletCamMode(float v)
            {
                SwingBulletCam.Mode = Mathf.RoundToInt(v);
            }

            internal string FormatBulletCamMode(float v)
            {
                // Three modes, 0 to 2; anything below 1 reads as off.
                return v >= 2f ? "2 · scope ride and action shots" : v >= 1f ? "1 · scope ride only" : "0 · off";
            }

            internal float BulletCamMusic()
            {
                // Exposes a flag as a 0 or 1 number so the menu can drive it with the same slider
                // machinery as the numeric options.
                return SwingBulletCam.Music ? 1f : 0f;
            }

            internal void SetBulletCamMusic(float v)
            {
                // Anything at or above one half turns the flag on, so a slider left at 0.5 counts
                // as on and 0.49 as off.
                SwingBulletCam.Music = v >= 0.5f;
            }

            internal string FormatBulletCamMusic(float v)
            {
                // Uses the same one-half cut as the setter, so the label always agrees with what
                // storing that value would do.
                return v >= 0.5f ? "on · a sting as it cuts in (Red Dead)" : "off";
            }

            internal float GunnerHold()
            {
                return SwingGunner.Hold;
            }

            internal void SetGunnerHold(float v)
            {
                SwingGunner.Hold = Mathf.RoundToInt(v);
            }

            internal string FormatGunnerHold(float v)
            {
                // Only 2 and above selects the newer hold; 1 and anything lower read as the old
                // behaviour.
                return v >= 2f ? "2 · one true hold, every camera" : "1 · as it was";
            }

            internal float GunPropLook()
            {
                return SwingGunProp.Look;
            }

            internal void SetGunPropLook(float v)
            {
                SwingGunProp.Look = Mathf.RoundToInt(v);
            }

            internal string FormatGunPropLook(float v)
            {
                // Same two-way split as the gunner hold: 2 and up is the painted look, everything
                // else the older one.
                return v >= 2f ? "2 · shaped and painted" : "1 · as they were";
            }

            internal float SwimKickRate()
            {
                return SwingSwim.KickRate;
            }

            internal void SetSwimKickRate(float v)
            {
                SwingSwim.KickRate = v;
            }

            internal string FormatSwimKickRate(float v)
            {
                // Scales the stored rate by 5.4 for display only; a rate of 1 reads "5.4 beats a
                // second" and 0.5 reads "2.7 beats a second". The stored value is unchanged.
                return (v * 5.4f).ToString("0.0") + " beats a second";
            }

            internal float SwimKickSize()
            {
                return SwingSwim.KickSize;
            }

            internal void SetSwimKickSize(float v)
            {
                SwingSwim.KickSize = v;
            }

            internal string FormatSwimKickSize(float v)
            {
                // The size is a fraction; 0.85 shows as "85%".
                return Mathf.Round(v * 100f) + "%";
            }

            internal float ParachuteStyle()
            {
                return SwingParachute.Style;
            }

            internal void SetParachuteStyle(float v)
            {
                SwingParachute.Style = Mathf.RoundToInt(v);
            }

            internal string FormatParachuteStyle(float v)
            {
                // Seven styles checked from the top; values below 2 read as the first, and 7 or
                // more as the last.
                return v >= 7f ? "7 · 6 with bones: holds its shape, falls and stays" : v >= 6f ? "6 · clean, real air, tunable" : v >= 5f ? "5 · as 4, the canopy cloth" : v >= 4f ? "4 · swoop, crashes, canopy leads" : v >= 3f ? "3 · swoop, real crashes" : v >= 2f ? "2 · swoop" : "1 · as it was";
            }

            internal float SixOpenTime()
            {
                return SwingParachute.SixOpenTime;
            }

            internal void SetSixOpenTime(float v)
            {
                // The Six values below are passed through unscaled and unrounded; only their
                // labels add units or percents.
                SwingParachute.SixOpenTime = v;
            }

            internal string FormatSixOpenTime(float v)
            {
                // Shown as a multiplier with two decimals, so 1.2 reads "1.20×".
                return v.ToString("0.00") + "×  ·  pilot chute, line stretch, inflation";
            }

            internal float SixArea()
            {
                return SwingParachute.SixArea;
            }

            internal void SetSixArea(float v)
            {
                SwingParachute.SixArea = v;
            }

            internal string FormatSixArea(float v)
            {
                // Shows square metres to one decimal and square feet as a whole number, using
                // 10.764 square feet per square metre: 20 gives "20.0 m²  ·  215 sq ft", since
                // 215.28 rounds to 215.
                return v.ToString("0.0") + " m²  ·  " + Mathf.RoundToInt(v * 10.764f) + " sq ft";
            }

            internal float SixTrim()
            {
                return SwingParachute.SixTrim;
            }

            internal void SetSixTrim(float v)
            {
                SwingParachute.SixTrim = v;
            }

            internal string FormatSixTrim(float v)
            {
                // The note ties the trim speed to a 20 square metre canopy; the number itself is
                // printed as stored, in metres per second.
                return v.ToString("0.0") + " m/s  ·  hands off, at 20 m²";
            }

            internal float SixTurn()
            {
                return SwingParachute.SixTurn;
            }

            internal void SetSixTurn(float v)
            {
                SwingParachute.SixTurn = v;
            }

            internal string FormatSixTurn(float v)
            {
                return v.ToString("0.00") + "×  ·  of a coordinated turn";
            }

            internal float SixBankMax()
            {
                return SwingParachute.SixBankMax;
            }

            internal void SetSixBankMax(float v)
            {
                SwingParachute.SixBankMax = v;
            }

            internal string FormatSixBankMax(float v)
            {
                // Whole degrees of bank for a full toggle; 35.4 shows as "35°".
                return v.ToString("0") + "°  ·  a full toggle";
            }

            internal float SixDamp()
            {
                return SwingParachute.SixDamp;
            }

            internal void SetSixDamp(float v)
            {
                SwingParachute.SixDamp = v;
            }

            internal string FormatSixDamp(float v)
            {
                // Every value from 0.995 up gets the critical note. For example, 1.0 reads "1.00
                // ·  critical, no overshoot", and 0.7 reads "0.70  ·  of critical".
                return v.ToString("0.00") + (v >= 0.995f ? "  ·  critical, no overshoot" : "  ·  of critical");
            }

            internal float SixFlare()
            {
                return SwingParachute.SixFlare;
            }

            internal void SetSixFlare(float v)
            {
                SwingParachute.SixFlare = v;
            }

            internal string FormatSixFlare(float v)
            {
                return v.ToString("0.00") + "×";
            }

            internal float SixCamDist()
            {
                return SwingParachute.SixCamDist;
            }

            internal void SetSixCamDist(float v)
            {
                SwingParachute.SixCamDist = v;
            }

            internal string FormatSixCamDist(float v)
            {
                // Camera distance in metres to one decimal; 6.25 and the like lose their second
                // decimal on screen only.
                return v.ToString("0.0") + " m";
            }

            internal float SixCamLag()
            {
                return SwingParachute.SixCamLag;
            }

            internal void SetSixCamLag(float v)
            {
                SwingParachute.SixCamLag = v;
            }

            internal string FormatSixCamLag(float v)
            {
                // Camera lag in seconds with two decimals.
                return v.ToString("0.00") + " s";
            }

            internal float SixForgive()
            {
                return SwingParachute.SixForgive;
            }

            internal void SetSixForgive(float v)
            {
                SwingParachute.SixForgive = v;
            }

            internal string FormatSixForgive(float v)
            {
                // A 0 to 1 fraction shown as a whole percent; 0.75 reads "75%" before the note.
                // The physics, wind, flare and tracking labels below use the same conversion.
                return Mathf.RoundToInt(v * 100f) + "%  ·  folds lighter, collapses rarer, refills sooner";
            }

            internal float SixTurnPhys()
            {
                return SwingParachute.SixTurnPhys;
            }

            internal void SetSixTurnPhys(float v)
            {
                SwingParachute.SixTurnPhys = v;
            }

            internal string FormatSixTurnPhys(float v)
            {
                return Mathf.RoundToInt(v * 100f) + "%  ·  toggle yaws it, his swing banks it, turns cost height";
            }

            internal float SixWind()
            {
                return SwingParachute.SixWind;
            }

            internal void SetSixWind(float v)
            {
                SwingParachute.SixWind = v;
            }

            internal string FormatSixWind(float v)
            {
                return Mathf.RoundToInt(v * 100f) + "%  ·  real wind, gusts, buildings' lift and lee";
            }

            internal float SixFlarePhys()
            {
                return SwingParachute.SixFlarePhys;
            }

            internal void SetSixFlarePhys(float v)
            {
                SwingParachute.SixFlarePhys = v;
            }

            internal string FormatSixFlarePhys(float v)
            {
                return Mathf.RoundToInt(v * 100f) + "%  ·  angle of attack, stall, ground effect";
            }

            internal float SixTrack()
            {
                return SwingParachute.SixTrack;
            }

            internal void SetSixTrack(float v)
            {
                SwingParachute.SixTrack = v;
            }

            internal string FormatSixTrack(float v)
            {
                // The note marks 0 as the head-down dive, so at 0 the label reads "0%" followed by
                // that explanation.
                return Mathf.RoundToInt(v * 100f) + "%  ·  W in the fall flies him (0: head-down dive)";
            }

            internal float SixSwing()
            {
                return SwingParachute.SixSwing;
            }

            internal void SetSixSwing(float v)
            {
                SwingParachute.SixSwing = v;
            }

            internal string FormatSixSwing(float v)
            {
                // The swing rate is printed in radians per second with two decimals; the note
                // gives 1.15 as the figure for real lines.
                return v.ToString("0.00") + " rad/s  ·  1.15 is real lines";
            }
        }
    }
}

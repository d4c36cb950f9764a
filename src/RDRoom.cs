/*
 * Switches the room's background to a chosen theme. ShowThemeBackgrounds first stops the scroll
 * and row-container tweens and restores the previous theme's scroll position when needed. It then
 * hides other backgrounds and resets shared effects. A switch on the theme turns on that theme's
 * GameObject or background list and sets the camera color, bloom, glow, vignette and offscreen
 * camera depths, with variant picking an alternate look. It writes class state that other members
 * read: currentTheme, currentEnvironment, activeBackground, defaultPositions and the kaleidoscope,
 * voxel and space flags. Finally it applies the theme's vertical offset to the row container and
 * optionally the first row, and shows any chosen background list.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RDUtils = RDTools.RDUtils;


/// <summary>
/// CONTAINS BOTH row containers and special background containers.
/// </summary>
public partial class RDRoom : RDBase
{
    public void ShowThemeBackgrounds(RDTheme theme,
        bool disableEffects = true, bool hideOtherBackgrounds = true, bool affectRowContainers = true, 
        bool firstRowOnFloorHack = false, bool paintRows = true, int variant = 0)
    {
        // Passing false stops the scroll tween where it is instead of completing it, so it cannot
        // jump to its end value while the theme is being swapped.
        scrollTween.Kill(false);

        // Read before HideAllThemeBackgrounds runs, because hiding could switch the ward off; this
        // keeps whether the ward was already showing when the call began, which the OrientalTechno
        // case uses.
        var isSamurai = samuraiWard != null && samuraiWard.activeSelf;
        // Only when switching to a different theme while scrolled: the old theme's default
        // position is restored here, before currentTheme is overwritten below, because the lookup
        // uses the outgoing theme as its key.
        if (scrolledPosition != 0 && activeBackground && currentTheme != theme)
        {
            ResetScroll(defaultPositions[currentTheme]);
            scrolledPosition = 0f;
        }

        if (hideOtherBackgrounds) HideAllThemeBackgrounds();
        if (disableEffects) DisableThemeGeneralEffects(paintRows);

        // DOKill returns how many tweens it stopped; the container is snapped back to the origin
        // only if one was running, so a half-finished move does not leave it offset.
        if (rowContainer.DOKill() > 0)
            rowContainer.localPosition = Vector2.zero;

        // rcPosX is not changed by any case and stays 0; rcPosY is set by some themes (-20, -40,
        // -6) and applied after the switch.
        var rcPosX = 0f;
        var rcPosY = 0f;

        //common backgrounds
        List<Background> backgroundList = null;

        // Cleared first so that themes which never assign an environment leave it null instead of
        // keeping the previous theme's object.
        currentEnvironment = null;
        currentTheme = theme;

        // Resets the custom background depth on every call; Basement is the only case below that
        // sets it again, to -100.
        SetCustomBackgroundDepth(0);
        switch (theme)
        {
            #region Vanilla Themes
            //standard themes
            case RDTheme.Intimate:
            case RDTheme.IntimateSimple:
            camera.backgroundColor = RDUtils.ARGBToColor(RDPresetColors.Peach);
            SetGlowColor(SpriteMode.Glow, Color.black.WithAlpha(0.2f), 1f);
            SetVignette(true);
            // IntimateSimple, or Intimate with variant 1, uses the simple background list; plain
            // Intimate instead enables a rain camera filter and leaves backgroundList null, so the
            // final loop shows nothing.
            if (variant == 1 || theme == RDTheme.IntimateSimple)
                backgroundList = tblIntimateSimple;
            else
                RDUtils.GetOrAddComponent<CameraFilterPack_Atmosphere_Rain_Pro>(camera).enabled = true;
            break;
            case RDTheme.InsomniacDay:
            case RDTheme.InsomniacNight:
            // Only InsomniacDay with variant 0 gets the day bloom settings; InsomniacNight, and
            // InsomniacDay with any other variant, fall to the night list and night bloom.
            if (theme == RDTheme.InsomniacDay && variant == 0)
            {
                backgroundList = tblInsomniac;

                var bloom = this.camBloom;
                bloom.enabled = true;
                bloom.Tint = RDUtils.RGBAToColor(0xff6215ffu);
                bloom.Threshold = 0.4f;
                bloom.KernelSize = 59;
                bloom.MasterAmount = 2.18f;
                SetGlowColor(SpriteMode.Glow, Color.black.WithAlpha(0.6f), 1f);
                SetVignette(true);
            }
            else
            {
                backgroundList = tblInsomniacN;
                var bloom = this.camBloom;
                bloom.enabled = true;
                bloom.Tint = RDUtils.RGBAToColor(0x2641fbffu);
                bloom.Threshold = 0.14f;
                bloom.KernelSize = 74.9f;
                bloom.MasterAmount = 3.36f;
                SetVignette(true);
                SetGlowColor(SpriteMode.Glow, Color.white.WithAlpha(0.6f), 1f);
            }

            break;
            
            case RDTheme.Matrix:
            backgroundList = tblMatrix;
            // Matrix turns all three kaleidoscope flags off, clearing any left over from an
            // earlier kaleidoscope or cross theme.
            kaleidoscopeMode = false;
            kaleidoscopeModeEmbers = false; 
            kaleidoscopeModeCross = false;
            // Sets each Matrix background's alpha directly instead of through a coroutine.
            foreach (var bg in backgroundList) bg.SetAlphaWithoutCoroutine();

            // The tracker is created only the first time Matrix is shown; later switches reuse it,
            // and its callback keeps updating the white glow from the tracked value.
            if (volTrackerMatrix == null)
                volTrackerMatrix =
                    scrVolumeTracker.Add(value => SetGlowColor(SpriteMode.Glow, Color.white, value), 0, 5);

            SetGlowColor(SpriteMode.Glow, Color.white, 0.75f);
            break;

            case RDTheme.NeonMuseum:
            AddThemeFX(RDThemeFX.RowGlowWhite);
            backgroundList = tblNeonMuseum;
            break;

            case RDTheme.CrossesStraight: case RDTheme.CrossesFalling:

            AddThemeFX(RDThemeFX.RowGlowWhite);

            //cross background
            kaleidoscopeModeCross = true;
            //flames
            kaleidoscopeModeEmbers = true;
            // The ember bloom and its tint are set for both cross themes; the kaleidoscope flags
            // above switch the cross and ember backgrounds on.
            emberBloom.enabled = true; 
            embers.kaleidoCam.GetComponent<VideoBloom>().Tint = RDUtils.RGBAToColor(0xc35353ffu);

            //temporary
            if (RDBase.Vfx.infiniteZoom)  camera.clearFlags = CameraClearFlags.SolidColor;
            else                          camera.clearFlags = CameraClearFlags.Depth;

            // A lower depth makes the kaleidoscope camera render before the main camera; it draws
            // into renderTexture, and the main camera draws over it.
            mKaleidoscopeCross.kaleidoCam.depth = camera.depth - 1; //behind the embers

            mKaleidoscopeCross.kaleidoCam.targetTexture = this.renderTexture;

            mKaleidoscopeCross.particleSystems[2].gameObject.SetActive(true); //sparkle particles
            embers.particleSystems[0].gameObject.SetActive(true); //embers can be reenabled
            // mode is true for CrossesFalling or variant 1; exactly one of particle systems 0 and
            // 1 is active, chosen by mode.
            var mode = theme == RDTheme.CrossesFalling || variant == 1;
            mKaleidoscopeCross.particleSystems[0].gameObject.SetActive(!mode); //background crosses
            mKaleidoscopeCross.particleSystems[1].gameObject.SetActive(mode); //background crosses

            break;
            case RDTheme.OrientalTechno:
            case RDTheme.OrientalTechnoClosed:

            // Locations count as changing while the conductor is scrubbing or when the ward was
            // not showing at the start of the call; in that case lanterns jump into place instead
            // of toggling.
            var isChangingLocations = conductor.isScrubbing || !isSamurai;
            // Closed when variant is 1 or the theme is OrientalTechnoClosed; OpenDoors and the
            // lantern calls receive the negation, meaning open.
            var isClosed = variant == 1 || theme == RDTheme.OrientalTechnoClosed;
            var script = samuraiWard.GetComponent<RDSamuraiWard>();
            samuraiWard.SetActive(true);
            // The door coroutine runs on game rather than on this room.
            game.StartCoroutine(script.OpenDoors(!isClosed, isChangingLocations, true));

            if (isChangingLocations) script.MoveLanternsInstant(!isClosed);
            else script.ToggleLanternPositions(!isClosed);

            // With null-conditional access, a missing data object makes the comparison false, so
            // SetOldVersion is called only when a version of 41 or lower is actually present.
            if (game.currentLevel.data?.settings.version <= 41)
                script.SetOldVersion(true);

            break;
            case RDTheme.TrainDay:
            case RDTheme.TrainNight:
            case RDTheme.DesertDay:
            case RDTheme.DesertNight:
            train.SetActive(true);

            // Night for variant 1 or either Night theme; the desert themes pass false to
            // ToggleTrain below, the train themes true.
            var isNighttime = variant == 1 || theme == RDTheme.TrainNight || theme == RDTheme.DesertNight;
            trainComp.SetNightMode(isNighttime);
            var isTrain = theme == RDTheme.TrainDay || theme == RDTheme.TrainNight;
            trainComp.ToggleTrain(isTrain);

            currentEnvironment = train.GetComponent<RDTrain>();
            activeBackground = train;

            break;

            case RDTheme.Tutorial:
            camera.backgroundColor = RDUtils.RGBAToColor(0xe2ba1cffu);
            tutorialBg.SetActive(true);
            tutorialBg.GetComponent<RDTutorial>().SetNotesColor(RDUtils.RGBAToColor(0xe2a21cffu));
            SetGlowColor(SpriteMode.Glow, Color.black.WithAlpha(0.2f), 1f);

            break;

            case RDTheme.Kaleidoscope:
            camera.backgroundColor = Color.black;
            kaleidoscopeMode = true;
            break;
            case RDTheme.PoliticiansRally:
            camera.backgroundColor = Color.black;
            backgroundList = tblPoliticiansRally;
            rcPosY = -20;
            SetGlowColor(SpriteMode.Outline, Color.black, 0.75f);
            break;

            case RDTheme.Rooftop:
            case RDTheme.RooftopSummer:
            case RDTheme.RooftopAutumn:
            rooftop.SetActive(true);
            //rooftop
            var rooftopMode = theme; 
            // Only the generic Rooftop theme reads variant: 1 maps to RooftopSummer and 2 to
            // RooftopAutumn; RooftopSummer and RooftopAutumn keep their own mode whatever the
            // variant.
            if (theme == RDTheme.Rooftop)
            {
                if (variant == 1) rooftopMode = RDTheme.RooftopSummer;
                else if (variant == 2) rooftopMode = RDTheme.RooftopAutumn;
            }
            rooftop.GetComponent<RDRooftop>().SetMode(RDRooftop.ModeFromTheme(rooftopMode));
            currentEnvironment = rooftop.GetComponent<RDRooftop>();

            break;
            case RDTheme.CubesFalling:
            case RDTheme.CubesFallingNiceBlue:
            AddThemeFX(RDThemeFX.RowGlowWhite);

            kaleidoscopeModeCross = true;

            // The clear flag depends on infiniteZoom: SolidColor when it is on, Depth when it is
            // off, which keeps the kaleidoscope camera's output underneath.
            if (RDBase.Vfx.infiniteZoom) camera.clearFlags = CameraClearFlags.SolidColor;
            else                              camera.clearFlags = CameraClearFlags.Depth;

            mKaleidoscopeCross.kaleidoCam.depth = camera.depth - 1; //behind the embers

            mKaleidoscopeCross.kaleidoCam.targetTexture = this.renderTexture;

            // The floor particle system is switched on for both cube themes; the cubes themselves
            // and the blue tints are added only for variant 1 or CubesFallingNiceBlue.
            mKaleidoscopeCross.particleSystems[3].gameObject.SetActive(true); //floor
            camera.backgroundColor = RDUtils.RGBAToColor(0xe3f8ecffu);
            if (variant == 1 || theme == RDTheme.CubesFallingNiceBlue)
            {
                mKaleidoscopeCross.particleSystems[0].gameObject.SetActive(true); //cubes
                embers.kaleidoCam.GetComponent<VideoBloom>().Tint = RDUtils.RGBAToColor(0x0993b8ffu);
                mKaleidoscopeCross.kaleidoCam.GetComponent<VideoBloom>().Tint = RDUtils.RGBAToColor(0x009cc5ffu);
                SetVignette(true);
            }
            break;
            #endregion


            #region GBA
            //gba themes
            case RDTheme.Sky:
            case RDTheme.NightSky:
            // Both branches use tblSky and differ only in bloom and glow; the first branch is
            // taken only for Sky with variant 0.
            if (theme == RDTheme.Sky && variant == 0)
            {
                backgroundList = tblSky;

                var bloom = this.camBloom;
                bloom.enabled = true;
                bloom.Tint = RDUtils.RGBAToColor(0xff6215ffu);
                bloom.Threshold = 0.4f;
                bloom.KernelSize = 59;
                bloom.MasterAmount = 2.18f;
                SetGlowColor(SpriteMode.Glow, Color.black.WithAlpha(0.6f), 1f);
                SetVignette(true);
            }
            else
            {
                backgroundList = tblSky;
                var bloom = camBloom;
                bloom.enabled = true;
                bloom.Tint = RDUtils.RGBAToColor(0x2641fbffu);
                bloom.Threshold = .14f;
                bloom.KernelSize = 74.9f;
                bloom.MasterAmount = 3.36f;
                SetVignette(true);
                SetGlowColor(SpriteMode.Glow, Color.white.WithAlpha(0.6f), 1f);
            }
            break;

            case RDTheme.BackAlley:
            backgroundList = tblBackAlley;

            // Adds the color-correction component to the camera if absent and enables it.
            RDUtils.GetOrAddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>(camera).enabled = true;

            SetGlowColor(SpriteMode.Glow, Color.white, 0.75f);
            var bloom1 = camBloom;
            bloom1.enabled = true;
            bloom1.Tint = RDUtils.RGBAToColor(0xee95e1ffu);
            bloom1.Threshold = 0.24f;
            bloom1.KernelSize = 42.9f;
            bloom1.MasterAmount = 0.94f;
            bloom1.MediumKernelScale = 1.9f; 
            bloom1.LargeKernelScale = 3.8f;
            SetVignette(true);
            break;

            case RDTheme.HallOfMirrors:
            camera.clearFlags = CameraClearFlags.Depth;
            break;

            case RDTheme.CoffeeShop: case RDTheme.CoffeeShopNight:

            coffeeShop.SetActive(true);
            // Night for variant 1 or CoffeeShopNight.
            coffeeShop.GetComponent<RDCoffeeShop>().SetNight(variant == 1 || theme == RDTheme.CoffeeShopNight);
            break;

            case RDTheme.Garden:
            case RDTheme.GardenNight:
            garden.SetActive(true);
            gardenComp.SetNightMode(variant == 1 || theme == RDTheme.GardenNight);
            // Garden is the only case that turns on row reflections, passing this room's index.
            game.currentLevel.EnableRowReflections(index);
            currentEnvironment = gardenComp;
            break;
            #endregion

            #region GBA R E M I S
            case RDTheme.HospitalWard:
            case RDTheme.HospitalWardNight:
            hospitalWard.SetActive(true);
            var comp = hospitalWard.GetComponent<RDMainWard>();
            comp.SetNightMode(variant == 1 || theme == RDTheme.HospitalWardNight); 

            comp.scrollRoom = index;
            int oldOffset = 1024;
            // Traced with index 2: realOffset is 0 and fullpos is 1024 + 2*RoomsXOffset. Each room
            // above 2 shifts the ward by a further hospitalRoomOffset.
            var realOffset = (index - 2) * hospitalRoomOffset; //for the RH split (old/new engine)
            float fullpos = oldOffset + RoomsXOffset * index;
            hospitalWard.transform.localPosition = new Vector3(fullpos + realOffset, 99, -50);
            // The stored default is fullpos - 2*hospitalRoomOffset; ResetScroll reads it when a
            // later call switches away while scrolled.
            defaultPositions[theme] = (fullpos + hospitalRoomOffset * -2);

            rcPosY = -40;
            currentEnvironment = hospitalWard.GetComponent<RDMainWard>();
            activeBackground = hospitalWard;
            break;

            case RDTheme.PaigeOffice:
            hospitalWard.SetActive(true);
            var comp1 = hospitalWard.GetComponent<RDMainWard>();
            comp1.GetComponent<RDMainWard>().SetNightMode(false);
            comp1.scrollRoom = index;
            int oldOffset1 = 1024;
            // A fixed -630 shift: with index 0 the ward sits at x = 1024 - 630 = 394, plus
            // RoomsXOffset for each further room.
            int realOffset1 = -1 * (480 + 150);
            hospitalWard.transform.localPosition = new Vector3(oldOffset1 + RoomsXOffset * index + realOffset1, 99, -50);
            currentEnvironment = hospitalWard.GetComponent<RDMainWard>();
            activeBackground = hospitalWard;
            break;

            case RDTheme.Basement:
            basement.SetActive(true);
            // Both basement characters are hidden when the theme is shown.
            basement.GetComponent<RDBasement>().typingIan.SetActive(false);
            basement.GetComponent<RDBasement>().paige.SetActive(false);
            SetCustomBackgroundDepth(-100);
            currentEnvironment = basement.GetComponent<RDBasement>();
            activeBackground = basement;
            break;

            case RDTheme.ColeWardNight:
            case RDTheme.ColeWardSunrise:
            coleWard.SetActive(true);
            // SetMode gets true only for ColeWardNight with variant 0; ColeWardSunrise, or any
            // non-zero variant, gets false.
            coleWard.GetComponent<RDHoodieBoyWard>().SetMode(variant == 0 && theme == RDTheme.ColeWardNight);
            break;

            case RDTheme.BoyWard:
            //dayroom
            boyWard.SetActive(true);
            break;

            case RDTheme.GirlWard:
            girlWard.SetActive(true);
            break;

            case RDTheme.Skyline:
            case RDTheme.SkylineBlue:
            // Skyline with variant 0 takes tblSkyline; SkylineBlue, or Skyline with another
            // variant, takes tblSkylineBlue.
            var blue = theme == RDTheme.Skyline && variant == 0;
            backgroundList = blue ? tblSkyline : tblSkylineBlue;
            break;

            #endregion

            #region Downloadable Themes
            case RDTheme.RollerDisco:
            rollerDisco.SetActive(true);
            var comp3 = rollerDisco.GetComponent<RDRollerDisco>();
            // Scroll speed is zeroed and the position refreshed at once.
            comp3.scrollSpeed = 0;
            comp3.UpdatePosition();
            activeBackground = rollerDisco;
            break;

            case RDTheme.Stadium: case RDTheme.StadiumStormy: case RDTheme.AthleteWard: case RDTheme.AthleteWardNight:
            athleteWard.SetActive(true);
            var comp2 = athleteWard.GetComponent<RDAthleteWard>();

            // Stadium themes and athlete ward themes share one object: night applies only to
            // AthleteWard with variant 1 or AthleteWardNight, storm only to Stadium with variant 1
            // or StadiumStormy.
            var isStadium = theme == RDTheme.Stadium || theme == RDTheme.StadiumStormy;
            comp2.SetStadium(isStadium);
            comp2.SetNightMode((theme == RDTheme.AthleteWard && variant == 1) || theme == RDTheme.AthleteWardNight);
            comp2.SetStorm((theme == RDTheme.Stadium && variant == 1) || theme == RDTheme.StadiumStormy, false);
            rcPosY = -6;
            // Stadium themes expose the component's stadiumEnvironment; ward themes expose the
            // component itself.
            currentEnvironment = isStadium ? comp2.stadiumEnvironment : comp2;
            activeBackground = athleteWard;

            break;
            case RDTheme.ProceduralTree:
            proceduralTree.SetActive(true);
            break;

            case RDTheme.RecordsRoom:
            recordsRoom.SetActive(true);
            activeBackground = recordsRoom;
            break;
            
            case RDTheme.Airport:
            airport.SetActive(true);
            activeBackground = airport;
            break;

            case RDTheme.AbandonedWard:
            abandonedWard.SetActive(true);
            activeBackground = abandonedWard;
            break;

            case RDTheme.FloatingHeart:
            case RDTheme.FloatingHeartWithCubes:
            case RDTheme.FloatingHeartBroken:
            case RDTheme.FloatingHeartBrokenWithCubes:

            AddThemeFX(RDThemeFX.RowGlowWhite);

            rotatingVoxelMode = true;

            if (RDBase.Vfx.infiniteZoom) camera.clearFlags = CameraClearFlags.SolidColor;
            else                              camera.clearFlags = CameraClearFlags.Depth;

            voxelObj.kaleidoCam.depth = camera.depth - 1; //behind the embers

            voxelObj.kaleidoCam.targetTexture = this.renderTexture;

            // Both unbroken heart themes use FloatingHearts; both broken ones use
            // HeartbrokenRaver.
            var voxelPattern = theme == RDTheme.FloatingHeart || theme == RDTheme.FloatingHeartWithCubes
                        ? RotatingVoxelMode.FloatingHearts
                        : RotatingVoxelMode.HeartbrokenRaver;
            
            voxelObj.SetVoxelMode(voxelPattern);

            // Cubes are on for either WithCubes theme or for variant 1 on any heart theme.
            var hasCubes = variant == 1 || theme == RDTheme.FloatingHeartWithCubes || theme == RDTheme.FloatingHeartBrokenWithCubes;
            voxelObj.SetCubeMode(hasCubes);
            camera.backgroundColor = RDUtils.RGBAToColor(0x220000ffu);
            break;

            case RDTheme.ZenGarden:
            rotatingVoxelMode = true;

            if (RDBase.Vfx.infiniteZoom) camera.clearFlags = CameraClearFlags.SolidColor;
            else                              camera.clearFlags = CameraClearFlags.Depth;

            voxelObj.kaleidoCam.depth = camera.depth - 1; //behind the embers

            voxelObj.kaleidoCam.targetTexture = this.renderTexture;

            voxelObj.SetVoxelMode(RotatingVoxelMode.ZenGarden);
            // Zen garden reuses the voxel camera setup but always turns cubes off.
            voxelObj.SetCubeMode(false);
            break;

            case RDTheme.Space:
            spaceMode = true;

            // In close-up the space cameras keep their settings; otherwise the main space camera
            // renders first (depth - 2), then stars (depth - 1), then the room camera, all into
            // renderTexture.
            if (!spaceBackground.isCloseup)
            {
                spaceBackground.mainCam.depth = camera.depth - 2; //behind the embers
                spaceBackground.mainCam.targetTexture = this.renderTexture;

                spaceBackground.starsCam.depth = camera.depth - 1;
                spaceBackground.starsCam.targetTexture = this.renderTexture;
            }
            break;

            case RDTheme.Vaporwave:
            backgroundList = tblVaporwave;
            break;
            #endregion

            case RDTheme.None:
            break;
        }

        // With affectRowContainers false, the theme's rcPosY is ignored and the container keeps
        // whatever offset it had.
        if (affectRowContainers)
        {
            SetRowContainerX(rcPosX);
            SetRowContainerY(rcPosY);
        }

        // The first row's tweens are killed and it is marked customPosition, so later layout does
        // not tween it back.
        if (firstRowOnFloorHack)
        {
            var row = firstRow;
            //fix for themes with rowcontainer offset: set the theme in first row's skin
            //make sure the row exists before or you get a permanent crash
            if (row != null)
            {
                row.positionTweenX.Kill();
                row.positionTweenY.Kill();
                row.customPosition = true;
                // Traced for PoliticiansRally: x = 35 + 0 = 35 and y = RDHeight/2 - 20.
                RDUtils.LocalMoveXY(row.transform, 35 + rcPosX, RDBase.Vfx.RDHeight / 2f + rcPosY);
                RepositionRowsAndStrips(false);
            }
        }

        // Themes driven by their own GameObject leave backgroundList null and return here;
        // list-based themes have each background made visible.
        if (backgroundList == null) return;
        foreach (var bg in backgroundList)
            bg.visible = true; //show
    }
}

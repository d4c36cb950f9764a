/*
 * Manages the game preview and the window-dance preview settings. UpdateGamePreviewScale fits the
 * preview into gameArea and derives the largest allowed scale. CycleGamePreviewScale steps through
 * scales up to that maximum and persists the choice as preferredPreviewScale. Window movement
 * toggles between Simulate and the persisted mode, and setting previewNeedsReload tints the
 * playback buttons. Screenshots copy the preview texture into a PNG next to the saved level file.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        private void UpdateGamePreviewScale()
        {
            // The base size is 352 x 198. When the virtual desktop texture is wider than 16:9 the
            // width grows; otherwise the height grows. For example, 2560 x 1080 gives about 469 x
            // 198.
            Vector2 renderTextureResolution = new Vector2(352, 198);
            if (game != null)
            {
                VirtualWindowChoreographer choreographer = game.windowChoreographer as VirtualWindowChoreographer;
                if (choreographer != null)
                {
                    RenderTexture renderTexture = choreographer.virtualDesktopRenderTexture;
                    if (renderTexture != null)
                    {
                        float gameAspectRatio = (renderTexture.width * 1f) / renderTexture.height;
                        renderTextureResolution = (gameAspectRatio > (16f / 9f)) ? new Vector2(renderTextureResolution.y * gameAspectRatio, renderTextureResolution.y) : new Vector2(renderTextureResolution.x, renderTextureResolution.x / gameAspectRatio);
                    }
                }
            }
            Vector2 containerSize = new Vector2(gameArea.rect.width, gameArea.rect.height);
            Vector2 halfRenderTextureResolution = renderTextureResolution / 2f;
            // Scales are measured against half the resolution. With an 800 x 450 area and the 352
            // x 198 base, half is 176 x 99, both ratios are about 4.55, and the maximum is about
            // 4.55.
            Vector2 maxScales = containerSize / halfRenderTextureResolution;
            maxGamePreviewScale = Mathf.Min(maxScales.x, maxScales.y);
            // A preferred scale of 100, stored when the user picks the maximum, is clamped here,
            // so it means "fill the area".
            gamePreviewScale = Mathf.Clamp(preferredPreviewScale, 0f, maxGamePreviewScale);
            // The scale button is hidden when the area barely fits more than scale 1.
            bool canChangeScale = maxGamePreviewScale > 1.1f;
            gamePreviewScaleButton.gameObject.SetActive(canChangeScale);
            gameView.rectTransform.sizeDelta = (renderTextureResolution / 2f) * gamePreviewScale;
            gamePreviewScaleText.text = String.Format("{0:#.#}x", gamePreviewScale);
            if (gameView.texture != null)
            {
                // Point filtering is used only at whole scales of 2 or more, or in fullscreen.
                // Fractional scales use bilinear filtering.
                bool textureFiltering = (gamePreviewScale % 1f == 0f && gamePreviewScale >= 2f) || fullscreen;
                gameView.texture.filterMode = textureFiltering ? FilterMode.Point : FilterMode.Bilinear;
            }
        }

        public void CycleGamePreviewScale()
        {
            float previousScale = gamePreviewScale;

            // With a maximum of 3.6 and a start of 1, clicks go 1, 2, 3, about 3.6, then back to
            // 1. The step past the last whole number lands on the maximum.
            if (Mathf.Approximately(gamePreviewScale, maxGamePreviewScale))
            {
                gamePreviewScale = 1f;
            }
            else if (gamePreviewScale + 1f > maxGamePreviewScale)
            {
                gamePreviewScale = maxGamePreviewScale - Mathf.Epsilon;
            }
            else
            {
                gamePreviewScale++;
            }

            bool maxScale = Mathf.Approximately(gamePreviewScale, maxGamePreviewScale);
            // The maximum is saved as 100 rather than its current value, so after the area changes
            // size the clamp still makes the preview fill it.
            preferredPreviewScale = maxScale ? 100f : gamePreviewScale;
            Persistence.SetLevelEditorGamePreviewScale(preferredPreviewScale);

            // Growing plays the higher pitch, and wrapping back down plays the lower one.
            float soundPitch = gamePreviewScale >= previousScale ? 1.4f : 1.0f;
            LevelEditorPlaySound("sndButtonClick", "LevelEditorActive", 1f, soundPitch);
        }

        public void TakeScreenshot()
        {
            // The screenshot is written next to openedFilePath, so a level with no path cannot
            // take one.
            if (String.IsNullOrEmpty(openedFilePath))
            {
                //If this is called, the current level has never been saved. Thus, we ask the user to save the level.
                RDEditorUtils.AskUserToSaveLevel(RDString.Get("editor.takeScreenshot.levelIsNotSaved"));
                LevelEditorPlaySound("sndEditorErrorLarge", "LevelEditorPassive");
                return;
            }

            if (gameView.texture != null)
            {
                RenderTexture currentRenderTexture = RenderTexture.active;
                RenderTexture scaledRenderTexture = gameView.texture as RenderTexture;
                // ReadPixels reads from the active render texture, so the preview texture is made
                // active and the previous one is restored right after.
                RenderTexture.active = scaledRenderTexture;

                // RGB24 drops the alpha channel.
                Texture2D screenshot = new Texture2D(scaledRenderTexture.width, scaledRenderTexture.height, TextureFormat.RGB24, false);
                screenshot.ReadPixels(new Rect(0, 0, scaledRenderTexture.width, scaledRenderTexture.height), 0, 0);

                RenderTexture.active = currentRenderTexture;

                byte[] bytes = screenshot.EncodeToPNG();
                // GetAvailableFilename is given "screenshot" and ".png" in the level's folder to
                // choose the output name.
                RDFile.WriteAllBytes(RDUtils.GetAvailableFilename(System.IO.Path.GetDirectoryName(openedFilePath) + "/screenshot", ".png"), bytes);
                LevelEditorPlaySound("sndEditorScreenshot");
            }
            else
            {
                printe("Texture is null");
            }
        }

        public void ToggleMute()
        {
            muteActive = !muteActive;
        }

        public void CycleWindowDance()
        {
            if (currentWindowMovement == WindowMovement.Simulate)
            {
                currentWindowMovement = Persistence.GetWindowMovement();
                // Any persisted mode other than Normal or OneScreen, including Simulate, becomes
                // Full.
                if (currentWindowMovement != WindowMovement.Normal && currentWindowMovement != WindowMovement.OneScreen)
                {
                    currentWindowMovement = WindowMovement.Full;
                }
                windowDanceButtonImage.sprite = currentScreenWindowDance;
            }
            else
            {
                currentWindowMovement = WindowMovement.Simulate;
                windowDanceButtonImage.sprite = simulateWindowDance;
            }
            // Changing the mode marks the preview as needing a reload, which tints the playback
            // buttons.
            previewNeedsReload = true;
        }

        public float currentWindowDanceRatio => ratios[currentRatioIndex];

        public void CycleWindowDanceRatio()
        {
            currentRatioIndex++;
            // The index wraps to 0 after the last entry in ratios.
            currentRatioIndex %= ratios.Length;
            currentRatioText.text = ratioText[currentRatioIndex];
        }

        private void SaveWindowDance()
        {
            // The mode is persisted only for levels that use window dance.
            if (LevelUsesWindowDance)
            {
                Persistence.SetLevelEditorWindowMovement(currentWindowMovement);
            }
        }
    }
}

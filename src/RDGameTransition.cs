/*
 * Covers the camera view with a grid of 16-unit transition tiles and animates them outward in
 * square rings from the tile nearest a selected entity. Start sizes the grid from the parent
 * orthographic camera, centres it and fills it through CalculateTransitionPieces. PlayTransition
 * then schedules each tile's animation with a per-ring delay and leaves the total length in
 * transitionDuration. The spriteName setter walks the whole grid, so it depends on the array that
 * Start creates.
 */
using RDLevelEditor;
using UnityEngine;
using System;
using RDTools;
using DG.Tweening;

public class RDGameTransition : RDBase {
    private string _spriteName;
    public GameObject transitionPiecePrefab;
    public RDTransitionPiece[,] transitionPieceArray;
    public float layerTimeDelay;
    public float pieceTransitionDuration;
    public bool isReversed;

    /// <summary>
    /// Pushes the sheet to every existing tile; tiles created later pick up _spriteName in
    /// CalculateTransitionPieces, so either order works.
    /// </summary>
    public string spriteName {
        get { return _spriteName; }
        set {
            _spriteName = value;
            for (int i = 0; i < transitionPieceArray.GetLength (0); i++) {
                for (int j = 0; j < transitionPieceArray.GetLength (1); j++) {
                    transitionPieceArray[i, j].SetSpriteSheet (_spriteName);
                }
            }
        }
    }

    private int yCorePos;
    private int xCorePos;
    private float width;
    private float height;
    [NonSerialized]
    public float transitionDuration;

    void Start () {
        var cam = GetComponentInParent<Camera>();

        height = 2f * cam.orthographicSize;
        width = height * cam.aspect;

        // One extra tile per axis covers the remainder: a view 100 units wide gives floor(100/16)
        // + 1 = 7 columns.
        int widthInTiles = Mathf.FloorToInt(width / 16f) + 1;
        int heightInTiles = Mathf.FloorToInt(height / 16f) + 1;

        transitionPieceArray = new RDTransitionPiece[widthInTiles, heightInTiles];

        // Shifts the grid back by half its size so it is centred on the parent: with 7 columns x
        // becomes -(7 × 16 / 2) = -56.
        transform.position = new Vector3(
            -1 * (transitionPieceArray.GetLength(0) * 16f / 2),
            -1 * (transitionPieceArray.GetLength(1) * 16f / 2),
            transform.position.z
        );

        CalculateTransitionPieces ();
    }

    public void CalculateTransitionPieces () {
        Vector3 localPosition = new Vector3(0f, 0f, transform.position.z);
        for (int x = 0; x < transitionPieceArray.GetLength(0); x++) {
            localPosition.x = x * 16;
            for (int y = 0; y < transitionPieceArray.GetLength(1); y++) {
                localPosition.y = y * 16;
                // Only empty slots get a tile, so repeated calls do not duplicate tiles.
                if (transitionPieceArray[x, y] == null) {
                    GameObject newTransitionPiece = Instantiate(transitionPiecePrefab, transform.localPosition + localPosition, transform.rotation, transform);
                    transitionPieceArray[x, y] = newTransitionPiece.GetComponent<RDTransitionPiece>();
                    transitionPieceArray[x, y].SetSpriteSheet(_spriteName);
                }
            }
        }
    }
    
    public void PlayTransition (SelectableEntity selectable, bool isReverting = false) {
        if (selectable == null || selectable.gameObject == null) return;

        var levelSelect = scnCurrent as scnLevelSelect;
        var trans = selectable.gameObject.transform;
        var cam = levelSelect.mainCamera;

        float selectablePosX = trans.position.x;
        float selectablePosY = trans.position.y;
        float cameraPosX = cam.transform.position.x;
        float cameraPosY = cam.transform.position.y;

        // Distance from the view's left edge to the entity: with width 100, camera x 0 and entity
        // x 20 this is 70, which rounds from 4.375 to column 4 before being clamped into the grid.
        var beatDurRelativeToCamera = width / 2 - (cameraPosX - selectablePosX);

        xCorePos = Mathf.RoundToInt(beatDurRelativeToCamera / 16f);
        xCorePos = Mathf.Clamp(xCorePos, 0, transitionPieceArray.GetUpperBound(0));

        beatDurRelativeToCamera = height / 2 - (cameraPosY - selectablePosY);

        yCorePos = Mathf.RoundToInt(beatDurRelativeToCamera / 16f);
        yCorePos = Mathf.Clamp(yCorePos, 0, transitionPieceArray.GetUpperBound(1));

        // Tiles from the core to the far edge, counting the core: 7 columns with core 4 gives 3.
        int xRadius = transitionPieceArray.GetLength(0) - xCorePos;
        int yRadius = transitionPieceArray.GetLength(1) - yCorePos;

        // Uses whichever of the four edge counts is strictly greater than the other three; when no
        // single one is, the last branch takes xRadius. That count times layerTimeDelay is the
        // delay of the farthest ring.
        if (yCorePos > xCorePos && yCorePos > yRadius && yCorePos > xRadius) transitionDuration = yCorePos * layerTimeDelay;
        else if (xCorePos > yCorePos && xCorePos > yRadius && xCorePos > xRadius) transitionDuration = xCorePos * layerTimeDelay;
        else if (yRadius > xCorePos && yRadius > yCorePos && yRadius > xRadius) transitionDuration = yRadius * layerTimeDelay;
        else transitionDuration = xRadius * layerTimeDelay;

        // In reverse the core starts at the largest delay and each ring subtracts layerTimeDelay,
        // so the outer rings play first.
        float timeDelay = isReversed ? transitionDuration : 0;
        // The stored length runs to the start of the last ring plus one tile's animation.
        transitionDuration = transitionDuration - layerTimeDelay + pieceTransitionDuration;

        transitionPieceArray[xCorePos, yCorePos].AnimateLineal (pieceTransitionDuration, timeDelay, isReverting);

        int upPosIter = yCorePos;
        int downPosIter = yCorePos;
        int leftPosIter = xCorePos;
        int rightPosIter = xCorePos;

        bool didExecuteTransition = false;
        // Each pass widens the square by one tile on every side and animates its border: the left
        // and right columns over the square's full height, then the top and bottom rows without
        // their corners, so no tile is animated twice. Tiles outside the grid are skipped, and the
        // loop ends after a pass that touched none.
        do {
            --upPosIter;
            --leftPosIter;
            ++downPosIter;
            ++rightPosIter;

            didExecuteTransition = false;

            timeDelay = isReversed ? timeDelay - layerTimeDelay : timeDelay + layerTimeDelay;

            for (int y = upPosIter; y <= downPosIter; ++y) {
                if (y < 0 || y >= transitionPieceArray.GetLength(1)) continue;
                
                if (leftPosIter >= 0 && leftPosIter < transitionPieceArray.GetLength(0)) {
                    didExecuteTransition = true;
                    transitionPieceArray[leftPosIter, y].AnimateLineal(pieceTransitionDuration, timeDelay, isReverting);
                }

                if (rightPosIter >= 0 && rightPosIter < transitionPieceArray.GetLength(0)) {
                    didExecuteTransition = true;
                    transitionPieceArray[rightPosIter, y].AnimateLineal(pieceTransitionDuration, timeDelay, isReverting);
                }
            }

            for (int x = leftPosIter + 1; x <= rightPosIter - 1; ++x) {
                if (x < 0 || x >= transitionPieceArray.GetLength(0)) continue;

                if (upPosIter >= 0 && upPosIter < transitionPieceArray.GetLength(1)) {
                    didExecuteTransition = true;
                    transitionPieceArray[x, upPosIter].AnimateLineal(pieceTransitionDuration, timeDelay, isReverting);
                }

                if (downPosIter >= 0 && downPosIter < transitionPieceArray.GetLength(1)) {
                    didExecuteTransition = true;
                    transitionPieceArray[x, downPosIter].AnimateLineal(pieceTransitionDuration, timeDelay, isReverting);
                }
            }
        } while (didExecuteTransition);

        // Adds a fixed 0.5 on top of the computed length.
        transitionDuration += 0.5f;
    }
}

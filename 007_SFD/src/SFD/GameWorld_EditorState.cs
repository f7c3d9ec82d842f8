/*
 * Declares the editor state the game world keeps between input events. It holds the left-button
 * drag action with its mouse-down position, the selection filter and the selected layers, and
 * positions saved before a move. It also holds rotation and resize data captured when those
 * actions start, the history lists with a grouping buffer and level, and a debug mouse joint with
 * its world.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using SFD.Tiles;

namespace SFD
{
    /// <summary>
    /// The map editor's state of the game world.
    /// </summary>
    public partial class GameWorld
    {
        #region Editor state
        /// <summary>
        /// Starts at None, so a fresh world has no drag action under way.
        /// </summary>
        private EditLeftMoveAction m_editLeftMoveAction = EditLeftMoveAction.None;
        private Vector2 m_editMouseDownWorldPosition;
        private ObjectPropertyInstance m_editTargetObjectPropertyInstance;
        private SelectionFilter m_editSelectionFitler = new SelectionFilter();
        private Dictionary<string, int> m_editSelectedLayers;
        private List<Vector2> m_editSelectionPositionBeforeMove = new List<Vector2>();
        private List<Vector2> m_editPreviewOffsets = new List<Vector2>();

        private bool m_editRotationInAction = false;
        private Vector2 m_editRotationPositionCenter;
        private Vector2 m_editRotationMouseStartPosition;
        /// <summary>
        /// One entry per object, holding its data from before the rotation.
        /// </summary>
        private List<EditHistoryItemObjectData> m_editRotationStatusesBeforeRotate = new List<EditHistoryItemObjectData>();

        private Tile.SIZEABLE m_editResizeSizeable = Tile.SIZEABLE.N;
        private EditHistoryItemObjectData m_editResizeDataBefore;
        /// <summary>
        /// Both resize handle fields start at N.
        /// </summary>
        private Tile.SIZEABLE m_sizeableOut = Tile.SIZEABLE.N;
        private Tile.SIZEABLE m_sizeableOutLastNonN = Tile.SIZEABLE.N;
        /// <summary>
        /// Null until assigned; each entry pairs a direction vector with an editor cursor.
        /// </summary>
        private Tuple<Vector2, SFD.MapEditor.EditorCurors>[] m_sizeableCursorsDirections;

        /// <summary>
        /// A list of lists: each inner list holds a group of history items.
        /// </summary>
        private List<List<EditHistoryItemBase>> m_editHistoryActions = new List<List<EditHistoryItemBase>>();
        private List<List<EditHistoryItemBase>> m_editHistoryActionsUndone = new List<List<EditHistoryItemBase>>();
        private List<EditHistoryItemBase> m_editHistoryGroupItems = new List<EditHistoryItemBase>();
        private int m_editHistoryGroupLevel = 0;
        /// <summary>
        /// The message starts with a line break.
        /// </summary>
        private string m_editHistoryErrorMessage = "\r\nThe map editor history could not be applied; the map may be in an unexpected state. Save it under a new name.";

        private ObjectData m_debugMouseObject;
        private MouseJoint m_debugMouseJoint;
        private World m_debugMouseWorld;
        #endregion
    }
}

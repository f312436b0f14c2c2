/*
 * Moves and merges bunches of letter tiles on a grid field. A MotionLetterElement is the parent
 * transform and rigidbody of one or more RenderLetterElement tiles. Its GameObject tag serves as
 * its state, and FixedUpdate branches on that tag to start a fall, step downward, snap to the grid
 * or stop. Dragging is BeginDrag, then Drag calls that set a target FixedUpdate lerps toward, then
 * EndDrag, which leaves the bunch falling. When two tiles of equal weight overlap, MatchNewWeight
 * on the tile being hit raises its weight by one and reports the pair to GameField.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace net.priririx.words
{
    /// <summary>
    /// Tag values from GameField drive this component: static, moving up, drag and moving down.
    /// Each is handled by one branch of FixedUpdate, and each branch but the last ends the step
    /// with a return.
    /// </summary>
    public class MotionLetterElement : MonoBehaviour
    {
        /// <summary>
        /// Tiles parented to this bunch. Several checks count the passing tiles and act only when
        /// the count equals renderLetters.Count, so every tile must agree; with an empty list the
        /// count is 0 and those checks pass. The list must exist before AddBunch or FixedUpdate
        /// uses it, which InitMotionContainer ensures.
        /// </summary>
        public List<RenderLetterElement> renderLetters; 
        
        private Transform _transform;

        /// <summary>
        /// Fetched lazily so callers that reach tr before Start runs still get the transform.
        /// </summary>
        public Transform tr
        {
            get
            {
                if (_transform == null)
                {
                    _transform = GetComponent<Transform>();
                }
                return _transform;
            }
        }

        private Rigidbody2D _rigidbody;

        public Rigidbody2D rbody
        {
            get
            {
                if (_rigidbody == null)
                {
                    _rigidbody = GetComponent<Rigidbody2D>();
                }
                return _rigidbody;
            }
        }

        public MoveDirection DirMove { get; set; }

        private AudioManager _audioManager { get { return ResourceManager.Instance.Audio; } }
        private ResourceManager _resourceManager { get { return ResourceManager.Instance; } }
        private LevelManager _levelManager { get { return ResourceManager.Instance.LevelManager; } }

        private GameField _gameField;
        /// <summary>
        /// The scene lookup runs only until a GameField is found and cached; Start also fills the
        /// cache.
        /// </summary>
        private GameField gameField
        {
            get
            {
                if (_gameField == null)
                {
                    _gameField = FindObjectOfType<GameField>();
                }
                return _gameField;
            }
        }

        private bool isDrag;
        /// <summary>
        /// World position the dragged bunch lerps toward; set by Drag and seeded in Start with the
        /// current position.
        /// </summary>
        private Vector3 targetPosition;
        /// <summary>
        /// Lerp rate per second, multiplied by the fixed step, so at a 0.02 s step each physics
        /// step covers 0.88 of the remaining gap to targetPosition.
        /// </summary>
        private float moveLerp = 44f;
        /// <summary>
        /// Per-step fall distance, set in Start as gravity 9.8 times one fixed step, pointing down:
        /// -0.196 at a 0.02 s step. Until Start runs it is 0, so MoveDown does not move the bunch.
        /// </summary>
        private float stepMoveDownY;
        /// <summary>
        /// Drag history shifted on each drag step: prev1PosLerp lags one step behind prev2PosLerp,
        /// and the drag branch measures from prev1PosLerp to detect a fast move.
        /// </summary>
        private Vector3 prev1PosLerp;
        private Vector3 prev2PosLerp;
        
        void Start()
        {
            stepMoveDownY = -1f * Time.fixedDeltaTime * 9.8f;
            targetPosition = tr.position;
            
            _gameField = FindObjectOfType<GameField>();
            _transform = GetComponent<Transform>();
        }

        void FixedUpdate()
        {
            // The history is shifted before moving, so prev1PosLerp holds the position recorded on
            // the prior drag step.
            if (isDrag)
            {
                prev1PosLerp = prev2PosLerp;
                prev2PosLerp = tr.position;
                
                // Each step closes a fraction of the gap: at a 0.02 s step a 1-unit gap shrinks to
                // 0.12.
                rbody.MovePosition(Vector3.Lerp(tr.position, targetPosition, moveLerp * Time.fixedDeltaTime));
            }

            // A resting bunch starts to fall only if every tile qualifies; the return keeps the
            // other branches from running in the same step.
            if (tr.tag.Equals(GameField.TAG_STATIC_LETTER))
            {
                /* Проверка условия движения вниз */
                
                int countMoveLetter = 0;
                for (int i = 0; i < renderLetters.Count; i++)
                {
                    // First probe: a letter just below that belongs to this same bunch means the
                    // tile rests on its own bunch, so it counts with no further checks.
                    RenderLetterElement belowLetter = gameField.GetIntersectOtherLetter(renderLetters[i], 0.2f, -0.1f, 0.2f, 0.4f, false);
                    if (belowLetter != null && renderLetters.Contains(belowLetter)) 
                        
                    { countMoveLetter++; continue; }

                    
                    RenderLetterElement belowMotionLetter = gameField.GetIntersectOtherLetter(renderLetters[i], 0.2f, -0.64f, 0.2f, 0.4f, false);
                    // && binds tighter than ||, so a tile counts when the first probe found an
                    // equal-weight letter it could merge into, or when the deeper probe finds
                    // nothing and one fall step still keeps the tile above startPosY.
                    if (belowLetter != null && renderLetters[i].IsEqualWeight(belowLetter.Weight) || belowMotionLetter == null && renderLetters[i].tr.position.y + stepMoveDownY > gameField.Value.startPosY)
                    {
                        countMoveLetter++;
                    }
                }

                if (countMoveLetter == renderLetters.Count)
                {
                    SetTag(GameField.TAG_MOVES_DOWN_LETTER);
                }
                return;
            }

            // A rising bunch is re-examined only once it is above startPosY plus one offset; below
            // that height its tag is left alone here, and MoveUpCompleted sets it to static and
            // snaps it.
            if (tr.tag.Equals(GameField.TAG_MOVES_UP_LETTER))
            {
                if (tr.position.y > gameField.Value.startPosY + gameField.Value.offset)
                {
                    int countMoveLetter = 0;
                    for (int i = 0; i < renderLetters.Count; i++)
                    {
                        RenderLetterElement belowLetter = gameField.GetIntersectOtherLetter(renderLetters[i], 0.2f, -0.1f, 0.2f, 0.4f, false);
                        if (belowLetter != null && renderLetters.Contains(belowLetter)) 
                        { countMoveLetter++; continue; }
                        
                        RenderLetterElement belowMotionLetter = gameField.GetIntersectOtherLetter(renderLetters[i], 0.2f, -0.64f, 0.2f, 0.4f, false);
                        if (belowLetter != null && renderLetters[i].IsEqualWeight(belowLetter.Weight) || belowMotionLetter == null && renderLetters[i].tr.position.y + stepMoveDownY > gameField.Value.startPosY)
                        {
                            countMoveLetter++;
                        }
                    }

                    if (countMoveLetter == renderLetters.Count)
                    {
                        SetTag(GameField.TAG_MOVES_DOWN_LETTER);
                    }
                }
                return;
            }

            // While dragged, each tile checks for an equal-weight letter overlapping it, and the
            // letter being hit takes the merge via MatchNewWeight.
            if (tr.tag.Equals(GameField.TAG_DRAG_LETTER))
            {
                // isMatch is shared across tiles, so after the first merge the later tiles skip
                // the sweep below.
                bool isMatch = false;
                for (int i = 0; i < renderLetters.Count; i++)
                {
                    RenderLetterElement overlapLetter = gameField.GetOverlapOtherLetter(renderLetters[i], 0.26f, false);
                    if (overlapLetter != null && renderLetters[i].IsEqualWeight(overlapLetter.Weight))
                    {
                        overlapLetter.MatchNewWeight(renderLetters[i]);
                        isMatch = true;
                    }

                    // A move of over 1 unit since the previous step may have jumped past a letter.
                    // Four points at 20, 40, 60 and 80 percent along that path are probed, and the
                    // first equal-weight hit merges. From (0,0) to (2,0) the probes sit at x 0.4,
                    // 0.8, 1.2 and 1.6.
                    if (!isMatch && Vector3.Distance(prev1PosLerp, rbody.position) > 1f)
                    {
                        RenderLetterElement backOverlapLetter1 = gameField.GetOverlapOtherLetterWithPosition(renderLetters[i], Vector3.Lerp(prev1PosLerp, rbody.position, 0.2f), 0.22f, false);
                        RenderLetterElement backOverlapLetter2 = gameField.GetOverlapOtherLetterWithPosition(renderLetters[i], Vector3.Lerp(prev1PosLerp, rbody.position, 0.4f), 0.22f, false);
                        RenderLetterElement backOverlapLetter3 = gameField.GetOverlapOtherLetterWithPosition(renderLetters[i], Vector3.Lerp(prev1PosLerp, rbody.position, 0.6f), 0.22f, false);
                        RenderLetterElement backOverlapLetter4 = gameField.GetOverlapOtherLetterWithPosition(renderLetters[i], Vector3.Lerp(prev1PosLerp, rbody.position, 0.8f), 0.22f, false);

                        if (backOverlapLetter1 != null && renderLetters[i].IsEqualWeight(backOverlapLetter1.Weight))
                        {
                            backOverlapLetter1.MatchNewWeight(renderLetters[i]);
                            isMatch = true;
                        }
                        else if (backOverlapLetter2 != null && renderLetters[i].IsEqualWeight(backOverlapLetter2.Weight))
                        {
                            backOverlapLetter2.MatchNewWeight(renderLetters[i]);
                            isMatch = true;
                        }
                        else if (backOverlapLetter3 != null && renderLetters[i].IsEqualWeight(backOverlapLetter3.Weight))
                        {
                            backOverlapLetter3.MatchNewWeight(renderLetters[i]);
                            isMatch = true;
                        }
                        else if (backOverlapLetter4 != null && renderLetters[i].IsEqualWeight(backOverlapLetter4.Weight))
                        {
                            backOverlapLetter4.MatchNewWeight(renderLetters[i]);
                            isMatch = true;
                        }
                    }
                }

                // After a merge, drag tags and physics layers are reset only if GameField no
                // longer reports a dragged letter.
                if (isMatch && gameField.DragLetter == null)
                {
                    gameField.ResetDragTag();
                    gameField.ResetPhysLayers();
                }
                
                return;
            }
            
            // Falling bunch, first pass. A tile counts if nothing is one fall step below it, if
            // the letter below is its own, or if that letter has equal weight and is not being
            // dragged; isMatch records the last case.
            if (tr.tag.Equals(GameField.TAG_MOVES_DOWN_LETTER))
            {
                int countMoveLetter = 0;
                bool isMatch = false;
                for (int i = 0; i < renderLetters.Count; i++)
                {
                    RenderLetterElement belowLetter = gameField.GetIntersectOtherLetter(renderLetters[i], 0.2f, stepMoveDownY, 0.2f, 0.4f, false);
                    if (belowLetter != null)
                    {
                        if (!renderLetters.Contains(belowLetter))
                        {
                            if (renderLetters[i].IsEqualWeight(belowLetter.Weight) && !belowLetter.Motion.tag.Equals(GameField.TAG_DRAG_LETTER))
                            {
                                RenderLetterElement overlapLetter = gameField.GetOverlapOtherLetter(renderLetters[i], 0.2f, false);
                                if (overlapLetter != null && renderLetters[i].IsEqualWeight(overlapLetter.Weight))
                                {
                                    overlapLetter.MatchNewWeight(renderLetters[i]);
                                    // A tile that merged at once is skipped, so the count falls
                                    // short and the early step below is not taken this step.
                                    continue;
                                }
                                
                                countMoveLetter++;
                                isMatch = true;
                            }
                        }
                        else
                        {
                            countMoveLetter++;
                        }
                    }
                    else
                    {
                        countMoveLetter++;
                    }
                }

                // When some tile falls onto a matching letter and all tiles count, the bunch steps
                // down at once. This skips the blocking checks below, which would otherwise stop
                // it on that letter.
                if (isMatch && countMoveLetter == renderLetters.Count)
                {
                    MoveDown();
                    return;
                }

                // Second pass, with the last probe argument true. Each tile either allows the
                // step, hands the bunch over to a letter that is rising or being dragged, or stops
                // the bunch with SetStatic.
                int countMoveDown = 0;
                for (int i = 0; i < renderLetters.Count; i++)
                {
                    RenderLetterElement belowLetter = gameField.GetIntersectOtherLetter(renderLetters[i], 0.2f, stepMoveDownY, 0.2f, 0.4f, true);
                    if (belowLetter != null && renderLetters.Contains(belowLetter))
                    {
                        countMoveDown++;
                    }
                    else if (belowLetter == null && renderLetters[i].tr.position.y + stepMoveDownY > gameField.Value.startPosY)
                    {
                        // Free space counts only if the step keeps the tile above startPosY;
                        // reaching that line falls through to SetStatic.
                        countMoveDown++;
                    }
                    else if (belowLetter != null && belowLetter.Motion.tag.Equals(GameField.TAG_MOVES_UP_LETTER))
                    { 
                        // Rests the bunch so this tile sits one offset above the rising letter,
                        // then rises with it. With an unscaled parent: letter at y 2.0, offset 1.2
                        // and tile local y 1.2 give bunch y 2.0, which places the tile at 3.2.
                        SetPosition(new Vector2(tr.position.x, belowLetter.tr.position.y + gameField.Value.offset - renderLetters[i].tr.localPosition.y));
                        SetTag(GameField.TAG_MOVES_UP_LETTER);
                    } 
                    else if (belowLetter != null && belowLetter.Motion.tag.Equals(GameField.TAG_DRAG_LETTER))
                    {
                        RenderLetterElement firstLetter = belowLetter;
                        //line count element
                        int countPosXEqual = 1;
                        // Starting from the letter hit, walks the dragged bunch to find its lowest
                        // tile.
                        for (int j = 0; j < belowLetter.Motion.renderLetters.Count; j++)
                        {
                            if (Helpers.Compare2Float(firstLetter.tr.position.x, belowLetter.Motion.renderLetters[j].tr.position.x))
                            { countPosXEqual++; }
                            if (firstLetter.tr.position.y > belowLetter.Motion.renderLetters[j].tr.position.y)
                            {
                                firstLetter = belowLetter.Motion.renderLetters[j];
                            }
                        }

                        // If that lowest tile sits on a rising letter, this bunch snaps one offset
                        // above the dragged letter and keeps falling. Otherwise nothing changes,
                        // and the tile does not count toward the step.
                        RenderLetterElement belowDragLetter = gameField.GetIntersectOtherLetter(firstLetter, 0.2f, -0.05f, 0.2f, 0.4f, true);
                        if (belowDragLetter != null && belowDragLetter.Motion.tag.Equals(GameField.TAG_MOVES_UP_LETTER))
                        {
                            SetPosition(new Vector2(tr.position.x, belowLetter.tr.position.y + gameField.Value.offset - renderLetters[i].tr.localPosition.y));
                            SetTag(GameField.TAG_MOVES_DOWN_LETTER);
                        }
                    }
                    else
                    {
                        // Anything else below, or reaching the startPosY line, ends the fall:
                        // SetStatic snaps the bunch, merges and notifies GameField.
                        SetStatic();
                    }
                }

                // Steps down only when every tile allowed it.
                if (countMoveDown == renderLetters.Count)
                {
                    MoveDown();
                }
            }
        }

        /// <summary>
        /// Maps the current position through GameField's row and line snapping; z is kept.
        /// </summary>
        public Vector3 GetPositionFixed()
        {
            float posX = gameField.GetFixedRowPosX(tr.position.x);
            float posY = gameField.GetFixedLinePosY(tr.position.y);
            return new Vector3(posX, posY, tr.position.z);
        }

        /// <summary>
        /// Ends the upward motion: the tag is set to static and the position is snapped to the
        /// grid.
        /// </summary>
        public void MoveUpCompleted()
        {
            tag = GameField.TAG_STATIC_LETTER;
            
            tr.position = GetPositionFixed();
        }
        
        /// <summary>
        /// Returns the bunch to an empty, kinematic, motionless state at the origin. The list is
        /// cleared, not discarded, so it can be refilled.
        /// </summary>
        public void Reset()
        {
            isDrag = false;

            tag = GameField.TAG_STATIC_LETTER;
            tr.position = Vector3.zero;
            rbody.isKinematic = true;
            rbody.velocity = Vector2.zero;

            if (renderLetters != null)
            {
                renderLetters.Clear();
            }
        }

        /// <summary>
        /// Restarts the bunch with a single tile. SetMotion parents it without keeping its world
        /// position, so the tile keeps its existing local offset under this transform.
        /// </summary>
        public void InitMotionContainer(RenderLetterElement bunchLetter)
        {
            if (renderLetters == null)
            {
                renderLetters = new List<RenderLetterElement>();
            }
            else
            {
                renderLetters.Clear();
            }

            bunchLetter.SetMotion(this);
            renderLetters.Add(bunchLetter);
        }
        
        /// <summary>
        /// Adds a tile while keeping its world position, then renormalizes local offsets and
        /// connector sprites. renderLetters must already exist, as InitMotionContainer ensures.
        /// </summary>
        public void AddBunch(RenderLetterElement bunchLetter)
        {
            bunchLetter.Motion = this;
            bunchLetter.tr.SetParent(tr, true);
            renderLetters.Add(bunchLetter);
            
            CorrectLocalPos();
            RedrawBunchSprite();
        }

        /// <summary>
        /// For each tile, hides its connector, then points it at any tile exactly one offset away
        /// in the same column or row. SetBunchSprite shows only one direction, so when a tile has
        /// several neighbours the last one found in list order wins. With offset 1.2, a tile at
        /// local (0,0) next to one at (0,1.2) gets Up.
        /// </summary>
        public void RedrawBunchSprite()
        {
            for (int i = 0; i < renderLetters.Count; i++)
            {
                renderLetters[i].SetBunchSprite(MoveDirection.None);

                for (int j = 0; j < renderLetters.Count; j++)
                {
                    RenderLetterElement element = renderLetters[j];
                    if (Helpers.Compare2Float(renderLetters[i].tr.localPosition.x, element.tr.localPosition.x))
                    {
                        if (Helpers.Compare2Float(renderLetters[i].tr.localPosition.y, element.tr.localPosition.y - gameField.Value.offset))
                        {
                            renderLetters[i].SetBunchSprite(MoveDirection.Up);
                        }
                        else if (Helpers.Compare2Float(renderLetters[i].tr.localPosition.y, element.tr.localPosition.y + gameField.Value.offset))
                        {
                            renderLetters[i].SetBunchSprite(MoveDirection.Down);
                        }
                    }
                    else if (Helpers.Compare2Float(renderLetters[i].tr.localPosition.y, element.tr.localPosition.y))
                    {
                        if (Helpers.Compare2Float(renderLetters[i].tr.localPosition.x, element.tr.localPosition.x - gameField.Value.offset))
                        {
                            renderLetters[i].SetBunchSprite(MoveDirection.Right);
                        }
                        else if (Helpers.Compare2Float(renderLetters[i].tr.localPosition.x, element.tr.localPosition.x + gameField.Value.offset))
                        {
                            renderLetters[i].SetBunchSprite(MoveDirection.Left);
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Moves one fall step by setting the transform directly rather than through the rigidbody.
        /// </summary>
        public void MoveDown()
        {
            Vector3 posNew = tr.position;
            posNew.y += stepMoveDownY;
            tr.position = posNew;
        }

        public void SetPosition(Vector3 pos)
        {
            tr.position = pos;
        }

        /// <summary>
        /// Snapping comes before the overlap checks so merges are tested at the grid position.
        /// GameField is told last, after any merges.
        /// </summary>
        public void SetStatic()
        {
            SetTag(GameField.TAG_STATIC_LETTER);
            
            tr.position = GetPositionFixed();

            
            for (int i = 0; i < renderLetters.Count; i++)
            {
                RenderLetterElement overlapLetter = gameField.GetOverlapOtherLetter(renderLetters[i], 0.2f, false);
                if (overlapLetter != null && renderLetters[i].IsEqualWeight(overlapLetter.Weight))
                {
                    overlapLetter.MatchNewWeight(renderLetters[i]);
                }
            }
            gameField.SetStatic(this);
        }

        public void SetTag(string t)
        {
            tag = t;
        }

        /// <summary>
        /// Shifts the child offsets so the smallest local x and y become 0, and moves the parent by
        /// the same amount so tiles stay put on screen. Example: local y values -1.2 and 0 give a
        /// minimum of -1.2, the children move to 0 and 1.2, and the parent's y drops by 1.2.
        /// Positions are rebuilt from Vector2, so z is set to 0.
        /// </summary>
        public void CorrectLocalPos()
        {
            if (renderLetters.Count > 0)
            {
                bool containsZeroVertical = false;
                bool hasNegativeVertical = false;
                float minValVertical = 0f;
                // Start values for the minimum search; a coordinate must be below 10 to replace
                // them.
                float diffValueVertical = 10f;
                
                bool containsZeroHorizontal = false;
                bool hasNegativeHorizontal = false;
                float minValHorizontal = 0f;
                float diffValueHorizontal = 10f;


                for (int containerIndex = 0; containerIndex < renderLetters.Count; containerIndex++)
                {
                    if (Helpers.Compare2Float(renderLetters[containerIndex].tr.localPosition.y, 0f))
                    {
                        containsZeroVertical = true;
                    }

                    // Rounded to four places so float noise such as -0.00001 is not treated as
                    // negative.
                    if (Math.Round(renderLetters[containerIndex].tr.localPosition.y, 4) < 0)
                    {
                        hasNegativeVertical = true;
                    }

                    if (renderLetters[containerIndex].tr.localPosition.y < diffValueVertical)
                    {
                        diffValueVertical = renderLetters[containerIndex].tr.localPosition.y;
                    }
                    
                    
                    if (Helpers.Compare2Float(renderLetters[containerIndex].tr.localPosition.x, 0f))
                    {
                        containsZeroHorizontal = true;
                    }

                    if (Math.Round(renderLetters[containerIndex].tr.localPosition.x, 4) < 0)
                    {
                        hasNegativeHorizontal = true;
                    }

                    if (renderLetters[containerIndex].tr.localPosition.x < diffValueHorizontal)
                    {
                        diffValueHorizontal = renderLetters[containerIndex].tr.localPosition.x;
                    }
                }

                // A shift runs when any offset is negative or none sits at 0, meaning the lowest
                // tile is not on the origin row.
                if (hasNegativeVertical || !containsZeroVertical)
                {
                    minValVertical = diffValueVertical;
                    for (int containerIndex = 0; containerIndex < renderLetters.Count; containerIndex++)
                    {
                        renderLetters[containerIndex].tr.localPosition = new Vector2(
                        renderLetters[containerIndex].tr.localPosition.x, renderLetters[containerIndex].tr.localPosition.y - minValVertical);
                    }
                
                    tr.position = new Vector2(tr.position.x, tr.position.y + minValVertical);
                }
                
                if (hasNegativeHorizontal || !containsZeroHorizontal)
                {
                    minValHorizontal = diffValueHorizontal;
                    for (int containerIndex = 0; containerIndex < renderLetters.Count; containerIndex++)
                    {
                        renderLetters[containerIndex].tr.localPosition = new Vector2(
                        renderLetters[containerIndex].tr.localPosition.x - minValHorizontal, renderLetters[containerIndex].tr.localPosition.y);
                    }
                
                    tr.position = new Vector2(tr.position.x + minValHorizontal, tr.position.y);
                }
            }
        }

        /// <summary>
        /// Makes the rigidbody dynamic for the drag, tags the bunch as dragged and switches each
        /// tile to its drag collider and sorting. Both history points are seeded with the current
        /// position, so the first sweep check measures no movement.
        /// </summary>
        public void BeginDrag(Vector3 position, RenderLetterElement dragRenderLetter)
        {
            rbody.isKinematic = false;
            tag = GameField.TAG_DRAG_LETTER;

            for (int i = 0; i < renderLetters.Count; i++)
            {
                renderLetters[i].OnBeginDrag();
            }
            
            prev1PosLerp = rbody.position;
            prev2PosLerp = rbody.position;
        }

        /// <summary>
        /// InverseTransformVector undoes only rotation and scale, not translation, so for an
        /// unrotated, unscaled bunch the pointer position passes through unchanged. Subtracting the
        /// grabbed tile's local offset puts the bunch origin where that tile lands under the
        /// pointer: pointer (3,5) with the tile at local (1.2,0) targets (1.8,5).
        /// </summary>
        public void Drag(Vector3 position, RenderLetterElement dragRenderLetter)
        {
            isDrag = true;
            Vector3 posVec3 = tr.InverseTransformVector(position);

            posVec3 -= dragRenderLetter.tr.localPosition;
           
            targetPosition = posVec3;
        }
        
        /// <summary>
        /// Snaps only x to a grid column and leaves y to the fall that the moving-down tag starts
        /// on the next physics step. The rigidbody goes back to kinematic and still.
        /// </summary>
        public void EndDrag()
        {
            isDrag = false;

            Vector3 positionFixed = GetPositionFixed();
            tr.position = new Vector3(positionFixed.x, tr.position.y, tr.position.z);
            
            tag = GameField.TAG_MOVES_DOWN_LETTER;
            rbody.isKinematic = true;
            rbody.velocity = Vector2.zero;
            
            gameField.ResetPhysLayers();
            for (int i = 0; i < renderLetters.Count; i++)
            {
                renderLetters[i].OnEndDrag();
            }
        }
    }

    /// <summary>
    /// One tile. Weights below ChestWeight index the current level's alphabet through WeightLocal;
    /// weights from ChestWeight up are special tiles with their own sprites and matching rules.
    /// </summary>
    public class RenderLetterElement : MonoBehaviour
    {
        /// <summary>
        /// Special weights: in IsEqualWeight, chest and key match each other, while rock,
        /// freeze-time and cast-top match nothing.
        /// </summary>
        public const int ChestWeight = 1000;
        public const int KeyWeight = 1001;
        public const int RockWeight = 1020;
        public const int FreezeTimeWeight = 1021;
        public const int CastTopWeight = 1022;

        [SerializeField] private SpriteRenderer crownSprite;
        [SerializeField] private SpriteRenderer bunchSprite;
        [SerializeField] private SpriteRenderer haloSprite;
        private int matchBonusId;
        
        private Transform _transform;
        public Transform tr
        {
            get
            {
                if (_transform == null)
                {
                    _transform = GetComponent<Transform>();
                }
                return _transform;
            }
        }

        [Header("Other")] 
        [SerializeField] private MotionLetterElement _motion;
        [SerializeField] private BoxCollider2D _boxCollider;
        [SerializeField] private CircleCollider2D _circleCollider;
        [SerializeField] private GameObject _colliderGameObject;
        [SerializeField] private SpriteRenderer _spriteRenderer;
        public SpriteRenderer spriteRenderer { get { return _spriteRenderer; } }
        public BoxCollider2D boxCollider { get { return _boxCollider; } }
        public GameObject colliderGameObject { get { return _colliderGameObject; } }
        /// <summary>
        /// Square of side offset centred on the tile's world position.
        /// </summary>
        public Rect rect
        {
            get
            {
                return new Rect(tr.position.x - gameField.Value.offset / 2f, tr.position.y - gameField.Value.offset / 2f, gameField.Value.offset, gameField.Value.offset);
            }
        }
        public MotionLetterElement Motion { get { return _motion; } set { _motion = value; } }
        public int MatchBonusId { get { return matchBonusId; } }

        public int Weight { get; private set; }
        /// <summary>
        /// Weights past the alphabet's last index subtract its length once: with 10 letters, weight
        /// 12 maps to index 2.
        /// </summary>
        public int WeightLocal { get { return Weight > _levelManager.CurrLevelData.Alphabet.Length-1? Weight - _levelManager.CurrLevelData.Alphabet.Length : Weight; } }


        private GameField _gameField;
        private GameField gameField
        {
            get
            {
                if (_gameField == null)
                {
                    _gameField = FindObjectOfType<GameField>();
                }
                return _gameField;
            }
        }

        private Tweener crownFadeTweener;
        private RenderLetterElement prevLeftLetterDrag;
        private RenderLetterElement prevBottomLetterDrag;
        private RenderLetterElement prevTopLetterDrag;
        private RenderLetterElement prevRightLetterDrag;

        private AudioManager _audioManager { get { return ResourceManager.Instance.Audio; } }
        private ResourceManager _resourceManager { get { return ResourceManager.Instance; } }
        private LevelManager _levelManager { get { return ResourceManager.Instance.LevelManager; } }

        void Start()
        {
            _gameField = FindObjectOfType<GameField>();
            _transform = GetComponent<Transform>();
        }

        void FixedUpdate()
        {
        }

        public void TriggerDetect(Collider2D coll, Transform parent)
        {
        }

        public void GameOver()
        {
            gameField.GameOver();
        }

        /// <summary>
        /// Parents without keeping world position and hides the connector; RedrawBunchSprite shows
        /// it again when neighbours exist.
        /// </summary>
        public void SetMotion(MotionLetterElement motionElem)
        {
            _motion = motionElem;
            tr.SetParent(_motion.tr, false);
            bunchSprite.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called on the tile being hit, with the moving tile as target, so this tile survives with
        /// target's weight plus one. A chest target gives 1001, which shows the key sprite; a key
        /// target gives 1002, and the sprite update is skipped. Particles use the chest-key colour
        /// at 1000 and above, white below 1, and the alphabet colour otherwise, before
        /// GameField.MatchWeightLetter is told.
        /// </summary>
        public void MatchNewWeight(RenderLetterElement target)
        {
            Weight = target.Weight + 1;

            if(Weight != KeyWeight + 1) UpdateSpriteRenderer();
            
            if (Weight >= ChestWeight)
            {
                gameField.Particles.ShowBoomParticle(tr.position, gameField.CustomLetterData.matchChestKeyColor);
            }
            else if (Weight - 1 < 0)
            {
                gameField.Particles.ShowBoomParticle(tr.position, Color.white);
            }
            else
            {
                gameField.Particles.ShowBoomParticle(tr.position, _levelManager.CurrLevelData.Alphabet[WeightLocal].color);
            }
            
            gameField.MatchWeightLetter(this, target);
        }
        
        /// <summary>
        /// Sets the weight and sprite. For a chest or key it also picks a bonus id with the int
        /// Random.Range, which excludes its upper bound, so ids run from 1 to
        /// matchKeyChestBonus.Length - 1.
        /// </summary>
        public void SetNewWeight(int v)
        {
            Weight = v;
            UpdateSpriteRenderer();
            
            if (Weight == ChestWeight || Weight == KeyWeight)
            {
                matchBonusId = Random.Range(1, gameField.CustomLetterData.matchKeyChestBonus.Length);
            }
        }

        /// <summary>
        /// After animDelay, shows a halo in this letter's alphabet colour at alpha 200, grows it
        /// from 0.96 to 1.3 over 0.8 s, fades it during the last 0.2 s and hides it at 0.82 s.
        /// WeightLocal is read when the delay ends, not when the call is made.
        /// </summary>
        public void AnimCastTopBooster(float animDelay, int newWeight)
        {
            DOVirtual.DelayedCall(animDelay, delegate
            {
                Color32 colorAlpha = _levelManager.CurrLevelData.Alphabet[WeightLocal].color;
                colorAlpha.a = 200;
                haloSprite.color = colorAlpha;
                haloSprite.transform.localScale = new Vector3(0.96f, 0.96f, 0.96f);
                haloSprite.gameObject.SetActive(true);
                
                haloSprite.transform.DOScale(1.3f, 0.8f).SetEase(Ease.Linear);
                haloSprite.DOFade(0f, 0.2f).SetEase(Ease.Linear).SetDelay(0.6f);
                
                DOVirtual.DelayedCall(0.82f, delegate
                {
                    haloSprite.gameObject.SetActive(false);
                });
            });
        }

        /// <summary>
        /// Special weights pick a sprite from CustomLetterData, and any other weight of 1000 or
        /// more leaves the sprite unchanged. Normal weights use the first active sprite of their
        /// alphabet entry.
        /// </summary>
        private void UpdateSpriteRenderer()
        {
            if (Weight >= ChestWeight)
            {
                if (Weight == ChestWeight || Weight == KeyWeight)
                {
                    spriteRenderer.sprite = Weight == ChestWeight ? gameField.CustomLetterData.chestSprite : gameField.CustomLetterData.keySprite;
                }
                else if (Weight == RockWeight)
                {
                    spriteRenderer.sprite = gameField.CustomLetterData.rockSprite;
                }
                else if (Weight == FreezeTimeWeight)
                {
                    spriteRenderer.sprite = gameField.CustomLetterData.freezeTimeSprite;
                }
                else if (Weight == CastTopWeight)
                {
                    spriteRenderer.sprite = gameField.CustomLetterData.castTopSprite;
                }
            }
            else
            {
                spriteRenderer.sprite = _levelManager.CurrLevelData.Alphabet[WeightLocal].active[0];
            }
        }

        /// <summary>
        /// Normal weights match only the same value. From ChestWeight up, only a chest-key pair
        /// returns true; every other case falls through to false, so two chests or two keys never
        /// match.
        /// </summary>
        public bool IsEqualWeight(int w)
        {
            if (Weight >= RenderLetterElement.ChestWeight)
            {
                if (Weight == RenderLetterElement.ChestWeight && w == RenderLetterElement.KeyWeight || Weight == RenderLetterElement.KeyWeight && w == RenderLetterElement.ChestWeight)
                {
                    return true;
                }

                if (Weight == RenderLetterElement.RockWeight || w == RenderLetterElement.RockWeight) return false;
                if (Weight == RenderLetterElement.FreezeTimeWeight || w == RenderLetterElement.FreezeTimeWeight) return false;
                if (Weight == RenderLetterElement.CastTopWeight || w == RenderLetterElement.CastTopWeight) return false;
            }
            else
            {
                return Weight == w;
            }

            return false;
        }

        public bool IsRock()
        {
            return Weight == RockWeight;
        } 
        
        public bool IsChest()
        {
            return Weight == ChestWeight;
        } 
        
        public bool IsKeyChest()
        {
            return Weight == KeyWeight;
        }
        
        public bool IsFreezeTime()
        {
            return Weight == FreezeTimeWeight;
        } 
        
        public bool IsCastTop()
        {
            return Weight == CastTopWeight;
        } 

        /// <summary>
        /// Restores the default colliders, sorting orders, layer and weight 0, and reparents the
        /// tile to the field at the origin.
        /// </summary>
        public void Reset()
        {
            _motion = null;
            _boxCollider.enabled = true;
            _circleCollider.enabled = false;
            spriteRenderer.sortingOrder = 0;
            crownSprite.sortingOrder = 5;
            colliderGameObject.layer = 9;
            Weight = 0;
            tr.SetParent(gameField.tr, false);
            tr.position = Vector3.zero;
            bunchSprite.gameObject.SetActive(false);
            matchBonusId = 0;
        }

        public void SetActiveCrown(bool isActive)
        {
            crownSprite.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// While dragged, the circle collider replaces the box, and sorting raises the tile and its
        /// crown above resting tiles.
        /// </summary>
        public void OnBeginDrag()
        {
            _boxCollider.enabled = false;
            _circleCollider.enabled = true;
            spriteRenderer.sortingOrder = 10;
            crownSprite.sortingOrder = 15;
        }
        
        /// <summary>
        /// Restores the resting colliders and sorting, then merges with an overlapping letter using
        /// plain weight equality; unlike IsEqualWeight, that does not pair a chest with a key. A
        /// release sound plays when nothing merges.
        /// </summary>
        public void OnEndDrag()
        {
            spriteRenderer.sortingOrder = 0;
            crownSprite.sortingOrder = 5;
            _boxCollider.enabled = true;
            _circleCollider.enabled = false;

            RenderLetterElement overlapLetter = gameField.GetOverlapOtherLetter(this, 0.2f, false);
            if (overlapLetter != null && Weight == overlapLetter.Weight)
            {
                overlapLetter.MatchNewWeight(this);
                gameField.ResetPhysLayers();
            }
            else
            {
                ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.Release);
            }
        }

        /// <summary>
        /// Offsets the single connector sprite 0.39 toward the neighbour; vertical links are
        /// rotated 90 degrees.
        /// </summary>
        public void SetBunchSprite(MoveDirection dir)
        {
            switch (dir)
            {
                case MoveDirection.Down:
                    bunchSprite.transform.localPosition = new Vector3(0f, -0.39f, 0f);
                    bunchSprite.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                    bunchSprite.gameObject.SetActive(true);
                    break;
                case MoveDirection.Up:
                    bunchSprite.transform.localPosition = new Vector3(0f, 0.39f, 0f);
                    bunchSprite.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                    bunchSprite.gameObject.SetActive(true);
                    break;
                case MoveDirection.Left:
                    bunchSprite.transform.localPosition = new Vector3(-0.39f, 0f, 0f);
                    bunchSprite.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                    bunchSprite.gameObject.SetActive(true);
                    break;
                case MoveDirection.Right:
                    bunchSprite.transform.localPosition = new Vector3(0.39f, 0f, 0f);
                    bunchSprite.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                    bunchSprite.gameObject.SetActive(true);
                    break;
                case MoveDirection.None:
                    bunchSprite.gameObject.SetActive(false);
                    break;
            }
        }
    }
}

/*
 * Groups the animations that one step of the combat flow starts into a block and calls the step's
 * continuation once every animation of that block has completed. StartAnimationBlock opens a new
 * block; AnimationStart and AnimationComplete register and report one running animation by the
 * object that plays it; WaitForCompletion closes the block with a callback that runs on a later
 * frame, once the block has been free of running animations for the given delay. A block that is
 * cancelled never calls back. Animations whose object is destroyed before they report count as
 * completed, so a block cannot wait forever on a removed view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    public class AnimationManager : MonoBehaviour
    {
        private class AnimationBlock
        {
            public List<GameObject> running = new List<GameObject>();
            public Action callback;
            public float delay;
            public bool waiting;
            public float idleTime;
        }

        private static AnimationManager _instance;

        /// <summary>
        /// The block that StartAnimationBlock opened last. AnimationStart adds to it, and
        /// WaitForCompletion and CancelAnimationBlock act on it.
        /// </summary>
        private AnimationBlock _currentBlock;

        /// <summary>
        /// Blocks that have a callback and wait for their animations, oldest first. A block stays
        /// here after a newer block is opened, so its callback still runs.
        /// </summary>
        private List<AnimationBlock> _waitingBlocks = new List<AnimationBlock>();

        /// <summary>
        /// Found in the scene on first access; when the scene has none, one is created, since the
        /// manager needs no inspector values.
        /// </summary>
        public static AnimationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<AnimationManager>();
                    if (_instance == null)
                    {
                        _instance = new GameObject("AnimationManager").AddComponent<AnimationManager>();
                    }
                }
                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        public void StartAnimationBlock()
        {
            // A previous block that already waits keeps waiting in _waitingBlocks; one without a
            // callback is simply dropped.
            _currentBlock = new AnimationBlock();
        }

        public void CancelAnimationBlock()
        {
            if (_currentBlock != null)
            {
                _waitingBlocks.Remove(_currentBlock);
                _currentBlock = null;
            }
        }

        public void AnimationStart(GameObject animatedObject)
        {
            if (_currentBlock == null)
            {
                _currentBlock = new AnimationBlock();
            }
            _currentBlock.running.Add(animatedObject);
        }

        public void AnimationComplete(GameObject animatedObject)
        {
            // The animation is reported to the block that registered it: the current block first,
            // then the waiting blocks from the oldest.
            if (_currentBlock != null && _currentBlock.running.Remove(animatedObject))
            {
                return;
            }
            foreach (AnimationBlock block in _waitingBlocks)
            {
                if (block.running.Remove(animatedObject))
                {
                    return;
                }
            }
        }

        public void WaitForCompletion(Action callback, float delay = 0)
        {
            if (_currentBlock == null)
            {
                _currentBlock = new AnimationBlock();
            }
            else if (_currentBlock.waiting)
            {
                // A second wait on the same block gets a block of its own that waits for the same
                // running animations, so the first callback is not replaced.
                AnimationBlock block = new AnimationBlock();
                block.running.AddRange(_currentBlock.running);
                _currentBlock = block;
            }

            _currentBlock.callback = callback;
            _currentBlock.delay = delay;
            _currentBlock.waiting = true;
            _currentBlock.idleTime = 0f;
            _waitingBlocks.Add(_currentBlock);
        }

        private void Update()
        {
            if (_waitingBlocks.Count == 0)
            {
                return;
            }

            // Callbacks may open and wait on new blocks, so the list is walked over a copy.
            AnimationBlock[] blocks = _waitingBlocks.ToArray();
            foreach (AnimationBlock block in blocks)
            {
                if (!_waitingBlocks.Contains(block))
                {
                    continue;
                }

                block.running.RemoveAll(o => o == null);
                if (block.running.Count > 0)
                {
                    block.idleTime = 0f;
                    continue;
                }

                block.idleTime += Time.deltaTime;
                if (block.idleTime < block.delay)
                {
                    continue;
                }

                _waitingBlocks.Remove(block);
                if (_currentBlock == block)
                {
                    _currentBlock = null;
                }
                if (block.callback != null)
                {
                    block.callback();
                }
            }
        }
    }
}

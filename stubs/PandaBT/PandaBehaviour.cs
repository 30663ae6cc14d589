// Stand-in for Panda BT (behaviour-tree plug-in): the component that compiles behaviour-tree scripts
// (TextAssets) and ticks them, binding each task name to a [Task] method of a component on the same
// GameObject. It ticks once a frame on EngineLoop.FrameTick while enabled (tickOn not Manual), or on Tick().
// The tree named "Root" (else the first tree) is the root; it starts over after it succeeds or fails.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Panda
{
    public class PandaBehaviour : BehaviourTree
    {
        public TextAsset[] scripts;
        public InspectorGuiData[] sourceInfos;
        public UpdateOrder tickOn = UpdateOrder.Update;

        private BTNode _root;
        private List<BTNode> _nodes = new List<BTNode>();
        private bool _compiled;
        private bool _subscribed;
        private bool _ticking;

        internal bool ResetRequested { get; private set; }

        public Status status { get; private set; }

        /// <summary>Raised after every tick.</summary>
        public event Action OnTicked;

        private void Awake()
        {
            Subscribe();
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        /// <summary>Takes the current scripts (as the inspector's Apply does) and compiles them.</summary>
        public void Apply()
        {
            Compile();
        }

        /// <summary>Parses the scripts and binds their tasks; errors are logged and leave no tree to run.</summary>
        public void Compile()
        {
            Subscribe();
            _compiled = true;
            _root = null;
            _nodes = new List<BTNode>();
            status = Status.Ready;

            List<string> sources = new List<string>();
            if (scripts != null)
            {
                foreach (TextAsset script in scripts)
                {
                    if (script != null && script.text != null)
                    {
                        sources.Add(script.text);
                    }
                }
            }
            if (sources.Count == 0)
            {
                Debug.LogError("PandaBehaviour on " + name + ": no script to compile");
                return;
            }

            BTParser parser = new BTParser(this);
            _root = parser.Parse(sources, _nodes);
            foreach (string error in parser.Errors)
            {
                Debug.LogError("PandaBehaviour on " + name + ": " + error);
            }
        }

        /// <summary>Puts the tree back to its start; the next tick runs it from the root.</summary>
        public void Reset()
        {
            if (_ticking)
            {
                ResetRequested = true;
            }
            foreach (BTNode node in _nodes)
            {
                node.Reset();
            }
            status = Status.Ready;
        }

        /// <summary>Runs the tree once.</summary>
        public void Tick()
        {
            if (!_compiled)
            {
                Compile();
            }
            if (_root == null)
            {
                status = Status.Failed;
            }
            else if (!_ticking)
            {
                _ticking = true;
                ResetRequested = false;
                Status result;
                try
                {
                    result = _root.Tick();
                }
                finally
                {
                    _ticking = false;
                }
                if (ResetRequested)
                {
                    ResetRequested = false;
                    Reset();
                }
                else
                {
                    status = result;
                }
            }

            Action ticked = OnTicked;
            if (ticked != null)
            {
                ticked();
            }
        }

        private void Subscribe()
        {
            if (!_subscribed)
            {
                _subscribed = true;
                EngineLoop.FrameTick += OnFrameTick;
            }
        }

        private void Unsubscribe()
        {
            if (_subscribed)
            {
                _subscribed = false;
                EngineLoop.FrameTick -= OnFrameTick;
            }
        }

        private void OnFrameTick()
        {
            if (this == null)
            {
                Unsubscribe();
                return;
            }
            if (tickOn == UpdateOrder.Manual || !enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            Tick();
        }
    }
}

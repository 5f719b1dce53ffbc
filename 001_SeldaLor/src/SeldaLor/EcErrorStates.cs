namespace SeldaLor
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Error states of the configuration, set by the notification codes (engine, core or view)
    /// registered for them. A dependency update of the engine or the core is a check round of its
    /// code family: its start clears the states that family set, its end tells the notifier that
    /// the problems are solved when states were set before the round and none is set after it.
    /// Other error sources (ESrc) report their own rounds through Handle(ESrc, EErr).
    /// </summary>
    public class EcErrorStates
    {
        public interface INotifier
        {
            void EcErrorStatesOnSolved();
        }

        /// <summary>
        /// Code families: SeldaLorCode, EcEniEngineCode, the view model codes.
        /// </summary>
        public enum StateIds
        {
            ECore,
            EEni,
            EView,
        }

        public enum EErrorState
        {
            AlwaysAdmin,
            EmiFolderCheck,
            EmiCheck,
            SlaveInfoImportError,
            IncompleteConfiguration,
            MultipleMaster,
            PartialSlaveCombination,
            WcToleranceCheckFailed,
            WcPartial,
            CycTimeCheckFailed,
            ProcessImageCollision,
            IOMappingFailed,
            ProcessImageSizeExceeded,
            CustomTaskInconsistence,
            EmiImportFailed,
            BusCycleTaskListErrors,
            NetworkWarning,
            TargetConfigIncomplete,
            PluginError,
        }

        /// <summary>
        /// Error sources with their own check rounds.
        /// </summary>
        public enum ESrc
        {
            /// <summary>The plug-in index check.</summary>
            PIDX,
        }

        public enum EErr
        {
            /// <summary>A new check round of the source starts.</summary>
            SetClearErr,
            /// <summary>The source found an error.</summary>
            SetErr,
            /// <summary>The round ends: the source's state is cleared unless it found an error.</summary>
            ClrErr,
        }

        private readonly INotifier _notifier;
        private readonly Dictionary<KeyValuePair<int, int>, EErrorState> _registered = new Dictionary<KeyValuePair<int, int>, EErrorState>();
        private readonly HashSet<KeyValuePair<int, EErrorState>> _set = new HashSet<KeyValuePair<int, EErrorState>>();
        private readonly HashSet<ESrc> _sourceErrors = new HashSet<ESrc>();
        private readonly HashSet<ESrc> _sourceErrorsInRound = new HashSet<ESrc>();
        private readonly HashSet<int> _setBeforeRound = new HashSet<int>();

        public EcErrorStates(INotifier notifier)
        {
            _notifier = notifier;
        }

        /// <summary>
        /// Registers that the code of the given family sets the error state.
        /// </summary>
        public void Add(int stateId, int code, EErrorState state)
        {
            _registered[new KeyValuePair<int, int>(stateId, code)] = state;
        }

        /// <summary>
        /// Handles a reported code of the given family.
        /// </summary>
        public void Handle(int stateId, int code)
        {
            if (IsRoundStart(stateId, code))
            {
                if (_set.Any(s => s.Key == stateId))
                {
                    _setBeforeRound.Add(stateId);
                }
                _set.RemoveWhere(s => s.Key == stateId);
            }
            else if (IsRoundEnd(stateId, code))
            {
                bool wasSet = _setBeforeRound.Remove(stateId);
                if (wasSet && !IsErrorStateSet())
                {
                    Solved();
                }
            }

            EErrorState state;
            if (_registered.TryGetValue(new KeyValuePair<int, int>(stateId, code), out state))
            {
                _set.Add(new KeyValuePair<int, EErrorState>(stateId, state));
            }
        }

        /// <summary>
        /// Handles a check round of an error source.
        /// </summary>
        public void Handle(ESrc src, EErr err)
        {
            switch (err)
            {
                case EErr.SetClearErr:
                    _sourceErrorsInRound.Remove(src);
                    break;
                case EErr.SetErr:
                    _sourceErrorsInRound.Add(src);
                    _sourceErrors.Add(src);
                    break;
                case EErr.ClrErr:
                    if (!_sourceErrorsInRound.Contains(src) && _sourceErrors.Remove(src) && !IsErrorStateSet())
                    {
                        Solved();
                    }
                    break;
            }
        }

        /// <summary>
        /// True when an error state other than the ignored ones is set.
        /// </summary>
        public bool IsErrorStateSet(EErrorState[] ignored = null)
        {
            var states = _set.Select(s => s.Value).ToList();
            if (_sourceErrors.Count > 0)
            {
                states.Add(EErrorState.PluginError);
            }
            return states.Any(state => ignored == null || !ignored.Contains(state));
        }

        private static bool IsRoundStart(int stateId, int code)
        {
            return (stateId == (int)StateIds.ECore && code == (int)SeldaLorCode.EStatUpdateDependenciesStarted) ||
                   (stateId == (int)StateIds.EEni && code == (int)EcEniEngine.EcEniEngineCode.EStatUpdateDependenciesStarted);
        }

        private static bool IsRoundEnd(int stateId, int code)
        {
            return (stateId == (int)StateIds.ECore && code == (int)SeldaLorCode.EStatUpdateDependenciesStopped) ||
                   (stateId == (int)StateIds.EEni && code == (int)EcEniEngine.EcEniEngineCode.EStatUpdateDependenciesStopped);
        }

        private void Solved()
        {
            if (_notifier != null)
            {
                _notifier.EcErrorStatesOnSolved();
            }
        }
    }
}

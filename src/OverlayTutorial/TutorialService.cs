/*
 * Holds an ordered list of tutorial steps and walks through them, passing each step's target, text
 * and button flags to an OverlayControl. The service subscribes its own nextStep and prevStep to
 * the overlay's message window, so that window's buttons move the step index. _currentStepIndex
 * and inProcessTutorial are the shared state. The index runs from -1 up to the step count, and
 * reaching the count ends the run and raises TutorialCompleted.
 */
using OverlayTutorial;
using System.Collections.Generic;
using System.Windows;

namespace OverlayTutorial
{
    /// <summary>
    /// Settings for one step; a null TargetElement shows the message without highlighting an
    /// element, and needSkipStep leaves the overlay hidden with only the text updated.
    /// </summary>
    public class TutorialStep
    {
        public string Description { get; set; }
        public UIElement TargetElement { get; set; }
        /// <summary>
        /// Called by nextStep when leaving this step forward, not by prevStep.
        /// </summary>
        public System.Action OnStepCompleted { get; set; }

        public bool needNextButton { get; set; }
        public bool needPrevButton { get; set; }

        public bool needSkipStep { get; set; }
    }






    public class TutorialService
    {
        public delegate void TutorialCompletedDelegate();
        public TutorialCompletedDelegate TutorialCompleted;


        private readonly List<TutorialStep> _steps;
        private int _currentStepIndex;

        public bool inProcessTutorial = false;


        private OverlayControl _overlayControl;
        private OverlayControl OverlayControlElement
        {
            get
            {
                return _overlayControl;
            }
            set
            {
                // Moves the button subscriptions from any previous overlay to the new one, so
                // clicks on the old window no longer drive this service.
                if (_overlayControl != null)
                {
                    _overlayControl.overlayMessageWindow.nextStep -= nextStep;
                    _overlayControl.overlayMessageWindow.prevStep -= prevStep;
                }

                _overlayControl = value;

                _overlayControl.overlayMessageWindow.nextStep += nextStep;
                _overlayControl.overlayMessageWindow.prevStep += prevStep;
            }
        }


        public TutorialService(OverlayControl overlayControl)
        {
            _steps = new List<TutorialStep>();

            OverlayControlElement = overlayControl;

            _currentStepIndex = -1; // Начинаем с -1, чтобы первый вызов nextStep запустил первый шаг
        }

        /// <summary>
        /// Leaves the overlay as it is; only the step list, index and running flag are cleared.
        /// </summary>
        public void ClearStep()
        {
            inProcessTutorial = false;

            _steps.Clear();
            _currentStepIndex = -1;
        }

        public void AddStep(TutorialStep step)
        {
            _steps.Add(step);
        }

        public void StartTutorial()
        {
            if (_steps != null && _steps.Count > 0)
            {
                // A second call while a run is in progress is ignored.
                if (!inProcessTutorial)
                {
                    inProcessTutorial = true;
                    // A new run starts at the first step, also after a completed one.
                    _currentStepIndex = -1;

                    nextStep();
                }
            }
        }

        public void nextStep()
        {
            // At -1 no step has been finished yet, so no callback runs.
            if (_currentStepIndex >= 0)
            {
                _steps[_currentStepIndex].OnStepCompleted?.Invoke();
            }

            _currentStepIndex++;

            // Example with three steps: from index 2 the callback of step 2 runs, the index
            // becomes 3, equal to Count, and the run ends.
            if (_currentStepIndex < _steps.Count)
            {
                _overlayControl.reset();

                _overlayControl.PositionOverlay(_steps[_currentStepIndex].TargetElement, _steps[_currentStepIndex].Description, _steps[_currentStepIndex].needNextButton, _steps[_currentStepIndex].needPrevButton, _steps[_currentStepIndex].needSkipStep);
            }
            else
            {
                _overlayControl.reset();
                inProcessTutorial = false;

                TutorialCompleted?.Invoke();
            }
        }


        public void prevStep()
        {
            _currentStepIndex--;

            // Clamped so that going back from the first step shows it again; OnStepCompleted is
            // not called when moving back.
            if (_currentStepIndex < 0)
            {
                _currentStepIndex = 0;
            }
            _overlayControl.reset();

            _overlayControl.PositionOverlay(_steps[_currentStepIndex].TargetElement, _steps[_currentStepIndex].Description, _steps[_currentStepIndex].needNextButton, _steps[_currentStepIndex].needPrevButton, _steps[_currentStepIndex].needSkipStep);
        }
    }
}

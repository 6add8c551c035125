/*
 * Turns a horizontal ScrollRect into a paged carousel. Start lays the content's children side by
 * side one viewport width apart, records the content position for each page as snap targets, and
 * wires the optional next and previous buttons. Update eases the content toward _lerp_target and
 * can advance pages on a timer. OnDrag calls OnBeginDrag on the first frame of a drag. OnEndDrag
 * then either jumps one page for a short, fast swipe or snaps to the nearest recorded position.
 * CurrentScreen derives the page from the content's left offset, and ChangeBulletsInfo keeps the
 * pagination toggles and buttons in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{

    [AddComponentMenu("UI/Extensions/Horizontal Scroll Snap")]
    [RequireComponent(typeof(ScrollRect))]
    public class HorizontalScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        public bool AutoScroll;
        /// <summary>
        /// Seconds between automatic page advances while AutoScroll is on; any navigation resets
        /// the timer.
        /// </summary>
        public float TimeAutoScroll = 1;
        public bool UseFastSwipe = true;
        /// <summary>
        /// The minimum horizontal distance, in local units, that a drag must cover to count as a
        /// fast swipe.
        /// </summary>
        public int FastSwipeThreshold = 100;
        // ScrollRect requires a viewport and container
        Transform _screensContainer;

        int _screens = 1;
        /// <summary>
        /// This is 1-based, because Start subtracts 1 from it, so 1 means the first page.
        /// </summary>
        int _startingScreen = 1;
        bool _fastSwipeTimer;
        int _fastSwipeCounter;
        /// <summary>
        /// This counts Update frames, not seconds: a drag lasting more than 30 frames is never a
        /// fast swipe.
        /// </summary>
        int _fastSwipeTarget = 30;

        List<Vector3> _positions;
        ScrollRect _scroll_rect;
        Vector3 _lerp_target;
        bool _lerp;
        /// <summary>
        /// The content width in local units, read from offsetMax.x after DistributePages sets it.
        /// </summary>
        int _containerSize;

        [TooltipAttribute("The gameobject that contains toggles which suggest pagination. (optional)")]
        public GameObject Pagination;

        [TooltipAttribute("Button to go to the next page. (optional)")]
        public GameObject NextButton;

        [TooltipAttribute("Button to go to the previous page. (optional)")]
        public GameObject PrevButton;

        /// <summary>
        /// True until the first OnDrag of a gesture, so the begin-drag logic runs once per drag;
        /// OnEndDrag sets it back to true.
        /// </summary>
        private bool _startDrag = true;

        private Vector3 _startPosition = new Vector3();
        /// <summary>
        /// Seconds since the last page change, which drives AutoScroll.
        /// </summary>
        float timeScroll;
        // Use this for initialization
        void Start()
        {
            _scroll_rect = gameObject.GetComponent<ScrollRect>();
            _screensContainer = _scroll_rect.content;

            // Pages must be laid out first, because the snap positions are read by moving the
            // scroll rect over the laid-out content.
            DistributePages();

            _screens = _screensContainer.childCount;

            _lerp = false;

            //BUILD POSITIONS FOR SNAP
            _positions = new List<Vector3>();
            if (_screens > 0)
            {
                for (int i = 0; i < _screens; i++)
                {
                    // Setting the normalized position moves the content at once, so localPosition
                    // then records where page i sits; with 4 pages, i maps to 0, 1/3, 2/3 and 1.
                    _scroll_rect.horizontalNormalizedPosition = (float)i / (_screens - 1);
                    _positions.Add(_screensContainer.localPosition);
                }
            }
            // Leaves the view on _startingScreen; for example, 1 gives 0, the leftmost page.
            _scroll_rect.horizontalNormalizedPosition = (float)(_startingScreen - 1) / (_screens - 1);
            _containerSize = (int)_screensContainer.gameObject.GetComponent<RectTransform>().offsetMax.x;
            //SHOW AND SUGGEST PAGINATION
            ChangeBulletsInfo(CurrentScreen());
            if (NextButton)
                NextButton.GetComponent<Button>().onClick.AddListener(() => { NextScreen(); });

            if (PrevButton)
                PrevButton.GetComponent<Button>().onClick.AddListener(() => { PreviousScreen(); });
        }

        void Update()
        {
            if (_lerp)
            {
                // Covers 7.5 × deltaTime of the remaining distance each frame, so the motion slows
                // near the target; at 60 fps that is 12.5% of the gap per frame.
                _screensContainer.localPosition = Vector3.Lerp(_screensContainer.localPosition, _lerp_target, 7.5f * Time.deltaTime);
                // Easing stops once the content is within 0.005 units of the target.
                if (Vector3.Distance(_screensContainer.localPosition, _lerp_target) < 0.005f)
                {
                    _lerp = false;
                }

                // Change the info bullets at the bottom of the screen. Just a visual helper for the user.
                if (Vector3.Distance(_screensContainer.localPosition, _lerp_target) < 10f)
                {
                    ChangeBulletsInfo(CurrentScreen());
                }
            }

            // If Fast Swipe then we need to know if the starting position was greater than .5 seconds ago
            if (_fastSwipeTimer)
            {
                // Counts Update frames while a drag is in progress; OnEndDrag reads the count.
                _fastSwipeCounter++;
            }
            timeScroll += Time.deltaTime;
            
            // Auto scroll wraps from the last page back to the first through NextScreen.
            if (AutoScroll && timeScroll > TimeAutoScroll)
            {
                timeScroll = 0;
                NextScreen();
            }
        }

        //도트 버튼으로 호출 됨
        public void NextScreen()
        {
            // Wraps to page 0 from the last page. The bullets switch to the destination at once,
            // before the move finishes.
            _lerp = true;
            if (CurrentScreen() < _screens - 1)
            {
                _lerp_target = _positions[CurrentScreen() + 1];
                ChangeBulletsInfo(CurrentScreen() + 1);
            }
            else
            {
                _lerp_target = _positions[0];
                ChangeBulletsInfo(0);
            }
            timeScroll = 0;
        }

        //도트 버튼으로 호출 됨
        public void PreviousScreen()
        {
            // Wraps to the last page from page 0.
            _lerp = true;
            if (CurrentScreen() > 0)
            {
                _lerp_target = _positions[CurrentScreen() - 1];
                ChangeBulletsInfo(CurrentScreen() - 1);
            }
            else
            {
                _lerp_target = _positions[_screens - 1];
                ChangeBulletsInfo(_screens - 1);
            }
            timeScroll = 0;
        }

        //스유핑으로 호출 됨
        private void NextScreenCommand()
        {
            _lerp = true;
            if (_currentScreen < _screens - 1)
            {
                _lerp_target = _positions[_currentScreen + 1];
                ChangeBulletsInfo(_currentScreen + 1);
            }
            else
            {
                _lerp_target = _positions[0];
                ChangeBulletsInfo(0);
            }
            timeScroll = 0;
        }

        //스유핑으로 호출 됨
        private void PrevScreenCommand()
        {
            // Same as PreviousScreen, but steps from the page saved at drag start.
            _lerp = true;
            if (_currentScreen > 0)
            {
                _lerp_target = _positions[_currentScreen - 1];
                ChangeBulletsInfo(_currentScreen - 1);
            }
            else
            {
                _lerp_target = _positions[_screens - 1];
                ChangeBulletsInfo(_screens - 1);
            }
            timeScroll = 0;
        }

        /// <summary>
        /// A linear scan for the recorded snap position nearest to start. A tie keeps the earlier
        /// page, and an empty list gives Vector3.zero.
        /// </summary>
        Vector3 FindClosestFrom(Vector3 start, List<Vector3> positions)
        {
            Vector3 closest = Vector3.zero;
            float distance = Mathf.Infinity;

            foreach (Vector3 position in _positions)
            {
                if (Vector3.Distance(start, position) < distance)
                {
                    distance = Vector3.Distance(start, position);
                    closest = position;
                }
            }
            return closest;
        }

        /// <summary>
        /// Takes the absolute offsetMin.x, clamps it to 1.._containerSize-1, divides by
        /// _containerSize, scales by _screens and truncates. With 3 pages and a container of 1500,
        /// an offset of 0 clamps to 1 and gives page 0, and an offset of 1000 gives 2. The upper
        /// clamp keeps the result below _screens.
        /// </summary>
        public int CurrentScreen()
        {
            // Give a little leeway at the start and end so you don't get 0 or Max
            var absPoz = System.Math.Abs(_screensContainer.gameObject.GetComponent<RectTransform>().offsetMin.x);
            absPoz = Mathf.Clamp(absPoz, 1, _containerSize - 1);
            float calcValue = absPoz / _containerSize * _screens;
            
            return (int)calcValue;
        }

        void ChangeBulletsInfo(int currentScreen)
        {
            //for page navigation
            if (Pagination)
            {
                for (int i = 0; i < Pagination.transform.childCount; i++)
                {
                    // Only toggle i for the current page is on. Every pagination child needs a
                    // Toggle, or this line throws.
                    Pagination.transform.GetChild(i).GetComponent<Toggle>().isOn = currentScreen == i;
                }
            }

            if (PrevButton)
            {
                // Previous hides on the first page and Next on the last, even though both methods
                // wrap around.
                PrevButton.SetActive(!(currentScreen == 0));
            }

            if (NextButton)
            {
                NextButton.SetActive(!(currentScreen == _screens - 1));
            }
        }

        /// <summary>
        /// Places child i at anchored x = i × viewport width and sizes it to the viewport; width
        /// stays 0. The content's offsetMax.x becomes the last offset plus half a page. For 3 pages
        /// in a 600-wide view, the children sit at 0, 600 and 1200 and the container width is 1500.
        /// </summary>
        void DistributePages()
        {
            //여기서 캔버스 상에서 표시되고 있는 모든 패널 및 패널이 될 것에 위치와 크기를 배포한다.
            RectTransform scroll_rect_rt = gameObject.GetComponent<RectTransform>();
            int width = 0;              //모든 패널을 첫 번째 테이크에서 배포의 첫 번째 위치를 보정 합니다.
            int spacer = (int)scroll_rect_rt.sizeDelta.x;              //보기로부터 다음 뷰에 오프셋 되는 것이 필요한 양. 

            int offsetX = 0;
            int containerWidth = 0;
            for (int i = 0; i < _screensContainer.transform.childCount; i++)
            {
                RectTransform child_rt = _screensContainer.transform.GetChild(i).gameObject.GetComponent<RectTransform>();
                offsetX = width + i * spacer;
                child_rt.anchoredPosition = new Vector2(offsetX, 0);
                child_rt.sizeDelta = new Vector2(scroll_rect_rt.sizeDelta.x, scroll_rect_rt.sizeDelta.y);   // match the size of the parent
            }

            containerWidth = offsetX + spacer / 2 + width * -1;
            _screensContainer.GetComponent<RectTransform>().offsetMax = new Vector2(containerWidth, 0);
        }

        #region Interfaces

        /// <summary>
        /// Drag 시작
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            _startPosition = _screensContainer.localPosition;
            _fastSwipeCounter = 0;
            _fastSwipeTimer = true;
            // Saves the page at drag start for the swipe commands.
            _currentScreen = CurrentScreen();
        }

        private int _currentScreen;

        /// <summary>
        /// Drag 끝
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            _startDrag = true;
            // Drag ends are ignored while horizontal scrolling is disabled.
            if (_scroll_rect.horizontal)
            {
                if (UseFastSwipe)
                {
                    fastSwipe = false;
                    _fastSwipeTimer = false;
                    // A fast swipe needs both at most _fastSwipeTarget frames and more than
                    // FastSwipeThreshold units moved. With the defaults, a 20-frame drag of 150
                    // units counts, but a 40-frame drag does not.
                    if (_fastSwipeCounter <= _fastSwipeTarget)
                    {
                        if (Math.Abs(_startPosition.x - _screensContainer.localPosition.x) > FastSwipeThreshold)
                        {
                            fastSwipe = true;
                        }
                    }

                    if (fastSwipe)
                    {
                        // If the content moved left (x decreased), the next page is shown;
                        // otherwise the previous one.
                        if (_startPosition.x - _screensContainer.localPosition.x > 0)
                            NextScreenCommand();
                        else
                            PrevScreenCommand();
                     }
                    else
                    {
                        // A slow or short drag settles on the nearest page.
                        _lerp = true;
                        _lerp_target = FindClosestFrom(_screensContainer.localPosition, _positions);
                    }
                }
                else
                {
                    _lerp = true;
                    _lerp_target = FindClosestFrom(_screensContainer.localPosition, _positions);
                }
            }
        }

        bool fastSwipe = false;

        /// <summary>
        /// Drag 이동
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            // Dragging cancels any easing so the content follows the pointer.
            _lerp = false;
            //If start dragging / swipe
            if (_startDrag)
            {
                //Call begin drag
                OnBeginDrag(eventData);
                _startDrag = false;
            }
        }

        #endregion
    }

}

/*
 * Implements a single-line text field that is rebuilt every frame from a TextInputState held by
 * the caller. GenerateElements handles selection, typed text and backspace, and calls listeners
 * when the value changes. It then returns a background image plus a text element showing either
 * the value or the placeholder, with a blinking underscore while selected. The value lives in the
 * state object, so it outlives the element, which menus construct anew on every render.
 */
using VoxelGame.Engine.Rendering;
using OpenTK.Mathematics;
using OpenTK.Windowing.GraphicsLibraryFramework;

namespace VoxelGame.Engine.UI
{
    public class TextInputElement : UIElement, IGenerateUIElements
    {
        private TextInputState _state;

        private string _defaultText;
        private bool _isDisabled;

        private Color4 _textColor = new Color4(250, 174, 62, 255);
        private Color4 _backgroundColor = new Color4(46, 80, 119, 255);
        private Color4 _defaultTextColor = new Color4(120,120,120, 255);
        private Color4 _disabledTextColor = new Color4(100,100,100, 255);
        private Color4 _disabledBackgroundColor = new Color4(180, 180, 180, 255);
        private float _fontSize;

        private Texture _backgroundTexture;

        /// <summary>
        /// Starts as a no-op so Invoke works even when no listener was added.
        /// </summary>
        private Action<string> _onChanged = x => { };

        public TextInputElement(TextInputState state, string defaultText, float fontSize, Texture backgroundTexture, Vector2 position, Vector2 size) : base(position, size, 0, Color4.White)
        {
            _state = state;
            _defaultText = defaultText;
            _isDisabled = false;
            _fontSize = fontSize;
            _backgroundTexture = backgroundTexture;
        }

        public TextInputElement AddListener(Action<string> onChange)
        {
            _onChanged += onChange;
            return this;
        }

        public TextInputElement SetColors(Color4 textColor, Color4 defaultTextColor, Color4 backgroundColor)
        {
            _textColor = textColor;
            _backgroundColor = backgroundColor;
            _defaultTextColor = defaultTextColor;
            return this;
        }

        public TextInputElement SetDisabledColors(Color4 textColor, Color4 backgroundColor)
        {
            _disabledTextColor = textColor;
            _disabledBackgroundColor = backgroundColor;
            return this;
        }

        public TextInputElement SetDisabled(bool disabled)
        {
            _isDisabled = disabled;
            return this;
        }


        public UIElement[] GenerateElements(float scale)
        {
            // Pressing Enter ends editing before this frame's input is applied.
            if (Input.KeyDown(Keys.Enter))
                _state.IsSelected = false;

            if (_state.IsSelected && !_isDisabled)
            {
                string oldValue = _state.Value;
                _state.Value += UIManager.CurrentFrameTextInput;

                if (Input.Key(Keys.Backspace))
                {
                    _state.TimeHoldingBackspace += Time.DeltaTime;

                    // The first press deletes one character. After 0.4 seconds of holding, one
                    // character goes per frame while the timer stays above 0.4, and each deletion
                    // takes 0.025 off the timer. At 60 frames per second, deletion settles near
                    // one character every 0.025 seconds.
                    if (Input.KeyDown(Keys.Backspace) || _state.TimeHoldingBackspace > 0.4f)
                    {

                        if(_state.TimeHoldingBackspace > 0.4f)
                            _state.TimeHoldingBackspace -= 0.025f;

                        // An empty value stays empty.
                        _state.Value = _state.Value.Substring(0, _state.Value.Length > 0 ? _state.Value.Length - 1 : 0);
                    }
                }
                else
                {
                    _state.TimeHoldingBackspace = 0;
                }

                // Listeners fire at most once per frame, and not at all when typing and deleting
                // in the same frame leave the value unchanged.
                if (oldValue != _state.Value)
                {
                    _onChanged.Invoke(_state.Value);
                }
            }

            Color4 activeBackgroundColor = _backgroundColor;
            Color4 displayedTextColor = string.IsNullOrEmpty(_state.Value) ? _defaultTextColor : _textColor;


            if (_isDisabled)
            {
                activeBackgroundColor = _disabledBackgroundColor;
                displayedTextColor = _disabledTextColor;
            }
            else if (Input.MouseUp(MouseButton.Button1))
            {
                // Releasing the left button anywhere selects the field only if the cursor is over
                // it, so clicking elsewhere deselects it. Disabled fields skip this step.
                _state.IsSelected = IsCursorHovering();
            }

            string displayedText = string.IsNullOrEmpty(_state.Value) ? _defaultText : _state.Value;

            if (_state.IsSelected)
            {
                // The underscore shows for 0.175 of every 0.5 time units, so it is visible 35% of
                // the time.
                if(Time.GameTime % 0.5f < 0.175f)
                    displayedText += "_";
            }

            // The text is anchored at Position minus half the Size, then moved 10 right and up by
            // half the spare height. For Size.Y 60 and a scaled font of 30, the text is raised 15.
            return new UIElement[]
            {
                new ImageElement(Position, Size, 0, activeBackgroundColor, _backgroundTexture),
                new TextElement(Position - (Size / 2) + new Vector2(10, (Size.Y - _fontSize * scale) / 2), 0, displayedTextColor, Engine.UI.Font.DefaultFont, displayedText, _fontSize * scale, TextElement.TextAlignment.BottomLeft)
            };
        }


    }

    /// <summary>
    /// TimeHoldingBackspace counts how long backspace has been held and resets to zero when it is
    /// released.
    /// </summary>
    public class TextInputState
    {
        public bool IsSelected = false;
        public string Value = "";
        public double TimeHoldingBackspace = 0;
    }
} 

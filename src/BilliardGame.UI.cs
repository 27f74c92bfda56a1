/*
 * Builds two hidden heads-up panels from Neoforce controls and sizes controls from XML layout
 * elements. Each Initialize method creates a MainMenu, registers it with the Manager, adds an
 * avatar ImageBox and labels, and stores the labels as the panel's Tag in a dictionary keyed by
 * GamerLabel, so later code reaches a label by key. LoadUISettings walks XML child elements and
 * the Controls collection by the same index. That means the order of Add calls decides which
 * element sizes each control. Both initializers assign uiGamerAvatar1.
 */
namespace Billiards
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    using Microsoft.Xna.Framework;

    using TomShane.Neoforce.Controls;

    #endregion //Using Directives

    /// <summary>
    /// The Billiard Game
    /// </summary>
    public partial class BilliardGame
    {
        #region Methods

        #region Private

        /// <summary>
        /// Applies one layout element to a control, then walks its child elements. Each element
        /// must carry Text, X, Y, Width and Height attributes; a missing one makes Attribute return
        /// null and throws. Numbers are read with a dot as the decimal point, whatever the culture.
        /// </summary>
        void LoadUISettings(XElement element, Control control)
        {
            //1) try to apply for Text
            string text = element.Attribute("Text").Value;
            // An empty Text attribute leaves the control's current text unchanged, but the empty
            // string is still used in the ClipBox and shot-controls checks below.
            if (!string.IsNullOrEmpty(text)) { control.Text = text; }

            //2) try to apply for X
            float x = float.Parse(element.Attribute("X").Value, CultureInfo.InvariantCulture);
            // X counts columns of a 32-column grid across displayWidth. For example, with
            // displayWidth 1280, X=4 gives Left 4*1280/32 = 160. A negative X keeps the current
            // Left.
            if (x >= 0) control.Left = (int)(x * this.displayWidth / 32f);

            //3) try to apply for Y
            float y = float.Parse(element.Attribute("Y").Value, CultureInfo.InvariantCulture);
            // Y counts rows of a 24-row grid. With displayHeight 720, Y=6 gives Top 6*720/24 =
            // 180. A negative Y keeps the current Top.
            if (y >= 0) control.Top = (int)(y * this.displayHeight / 24f);

            //4) try to apply for Width
            float width = float.Parse(element.Attribute("Width").Value, CultureInfo.InvariantCulture);
            // Zero or negative keeps the current Width. The int cast truncates: with displayWidth
            // 1000, Width=0.7 gives 21.875, which becomes 21.
            if (width > 0) control.Width = (int)(width * this.displayWidth / 32f);

            //5) try to apply for Height
            float height = float.Parse(element.Attribute("Height").Value, CultureInfo.InvariantCulture);
            // Same truncation as Width, but on the 24-row grid. Zero or negative keeps the current
            // Height.
            if (height > 0) control.Height = (int)(height * this.displayHeight / 24f);

            //6) if the control is shot pitch rectangle
            if (text == "SHOT-CONTROLS UI")
            {
                // This runs after Left and Top are set, so the rectangle follows the newly scaled
                // position. The added offsets are fixed pixels that do not scale with the display
                // size.
                this.shotPitchControlRectangle.X = control.Left + 1080;
                this.shotPitchControlRectangle.Y = control.Top + 255;
            }

            //7) further recursion if we have the child controls
            for (int i = 0; i < element.Elements().Count(); i++)
            {
                // The i-th XML child configures the i-th control in the collection. An element
                // with more children than the control has throws from ElementAt. Controls of types
                // not tested below are skipped but still use up their element index.
                Control childControl = control.Controls.ElementAt(i);
                // When a ClipBox is found, every child element from the first onward is applied to
                // the ClipBox's own controls, including elements already applied to earlier
                // siblings.
                if (childControl is ClipBox)
                {
                    for (int j = 0; j < element.Elements().Count(); j++)
                    {
                        LoadUISettings(element.Elements().ElementAt(j),
                                        childControl.Controls.ElementAt(j));
                    }
                    // Leaving the loop here means siblings after the ClipBox are never configured,
                    // and their elements have already gone to the ClipBox.
                    break;
                }
                else if (childControl is Label || childControl is ImageBox ||
                        childControl is ProgressBar || childControl is Button)
                    LoadUISettings(element.Elements().ElementAt(i), childControl);
            }
        }

        /// <summary>
        /// Creates the panel holding one avatar and the labels whose GamerLabel keys end in 1. Only
        /// Group1 gets an Animatable Tag, looping LightSeaGreen to Ivory and back; Tag1 keeps a
        /// fixed colour. The order of the Add calls sets the child indexes that LoadUISettings
        /// matches against.
        /// </summary>
        void InitializeNeoforceCommonHud()
        {
            this.uiCommonHud = new MainMenu(this.Manager);
            // Starts hidden, so it does not appear until other code sets Visible.
            this.uiCommonHud.Visible = false;
            this.Manager.Add(this.uiCommonHud);
            this.uiGamerAvatar1 = new ImageBox(this.Manager);
            this.uiCommonHud.Add(this.uiGamerAvatar1);
            // Dictionary.Add throws on a repeated key, so each GamerLabel may appear only once per
            // panel.
            Dictionary<GamerLabel, Label> labels =
                        new Dictionary<GamerLabel, Label>();
            Label tag1 = new Label(this.Manager);
            tag1.TextColor = Color.LightSeaGreen;
            this.uiCommonHud.Add(tag1);
            labels.Add(GamerLabel.Tag1, tag1);
            Label group1 = new Label(this.Manager);
            group1.TextColor = Color.LightSeaGreen;
            group1.Tag = new Animatable(group1, Color.LightSeaGreen, Color.Ivory,
                        Color.LightSeaGreen, AnimatableMode.Loop, 0);
            this.uiCommonHud.Add(group1);
            labels.Add(GamerLabel.Group1, group1);
            Label score1 = new Label(this.Manager);
            this.uiCommonHud.Add(score1);
            labels.Add(GamerLabel.Score1, score1);
            Label scoreValue1 = new Label(this.Manager);
            this.uiCommonHud.Add(scoreValue1);
            labels.Add(GamerLabel.ScoreValue1, scoreValue1);
            Label level1 = new Label(this.Manager);
            this.uiCommonHud.Add(level1);
            labels.Add(GamerLabel.Level1, level1);
            Label levelValue1 = new Label(this.Manager);
            this.uiCommonHud.Add(levelValue1);
            labels.Add(GamerLabel.LevelValue1, levelValue1);
            Label token1 = new Label(this.Manager);
            this.uiCommonHud.Add(token1);
            labels.Add(GamerLabel.Token1, token1);
            Label tokenValue1 = new Label(this.Manager);
            this.uiCommonHud.Add(tokenValue1);
            labels.Add(GamerLabel.TokenValue1, tokenValue1);

            // Code reading the labels must cast Tag back to Dictionary<GamerLabel, Label>.
            this.uiCommonHud.Tag = labels;
        }

        /// <summary>
        /// Builds the two-sided panel: an avatar plus eight labels for the 1 keys, then the same
        /// for the 2 keys. Here Tag and Group labels on both sides animate, unlike the other panel.
        /// </summary>
        void InitializeNeoforceGameHud()
        {
            this.uiGameHud = new MainMenu(this.Manager);
            this.uiGameHud.Visible = false;
            this.Manager.Add(this.uiGameHud);
            Dictionary<GamerLabel, Label> labels =
                        new Dictionary<GamerLabel, Label>();

            // Replaces whatever uiGamerAvatar1 held before. If InitializeNeoforceCommonHud ran
            // first, its ImageBox stays in that panel but the field now points to this one.
            this.uiGamerAvatar1 = new ImageBox(this.Manager);
            this.uiGameHud.Add(this.uiGamerAvatar1);
            Label tag1 = new Label(this.Manager);
            tag1.TextColor = Color.LightSeaGreen;
            tag1.Tag = new Animatable(tag1, Color.LightSeaGreen, Color.Ivory,
                        Color.LightSeaGreen, AnimatableMode.Loop, 0);
            this.uiGameHud.Add(tag1);
            labels.Add(GamerLabel.Tag1, tag1);
            Label group1 = new Label(this.Manager);
            group1.TextColor = Color.LightSeaGreen;
            group1.Tag = new Animatable(group1, Color.LightSeaGreen, Color.Ivory,
                        Color.LightSeaGreen, AnimatableMode.Loop, 0);
            this.uiGameHud.Add(group1);
            labels.Add(GamerLabel.Group1, group1);
            Label score1 = new Label(this.Manager);
            this.uiGameHud.Add(score1);
            labels.Add(GamerLabel.Score1, score1);
            Label scoreValue1 = new Label(this.Manager);
            this.uiGameHud.Add(scoreValue1);
            labels.Add(GamerLabel.ScoreValue1, scoreValue1);
            Label level1 = new Label(this.Manager);
            this.uiGameHud.Add(level1);
            labels.Add(GamerLabel.Level1, level1);
            Label levelValue1 = new Label(this.Manager);
            this.uiGameHud.Add(levelValue1);
            labels.Add(GamerLabel.LevelValue1, levelValue1);
            Label token1 = new Label(this.Manager);
            this.uiGameHud.Add(token1);
            labels.Add(GamerLabel.Token1, token1);
            Label tokenValue1 = new Label(this.Manager);
            this.uiGameHud.Add(tokenValue1);
            labels.Add(GamerLabel.TokenValue1, tokenValue1);

            // The second set is added after the first, so its controls follow the first set in
            // child index order.
            this.uiGamerAvatar2 = new ImageBox(this.Manager);
            this.uiGameHud.Add(this.uiGamerAvatar2);
            Label tag2 = new Label(this.Manager);
            tag2.TextColor = Color.LightSeaGreen;
            tag2.Tag = new Animatable(tag2, Color.LightSeaGreen, Color.Ivory,
                        Color.LightSeaGreen, AnimatableMode.Loop, 0);
            this.uiGameHud.Add(tag2);
            labels.Add(GamerLabel.Tag2, tag2);
            Label group2 = new Label(this.Manager);
            group2.TextColor = Color.LightSeaGreen;
            group2.Tag = new Animatable(group2, Color.LightSeaGreen, Color.Ivory,
                        Color.LightSeaGreen, AnimatableMode.Loop, 0);
            this.uiGameHud.Add(group2);
            labels.Add(GamerLabel.Group2, group2);
            Label score2 = new Label(this.Manager);
            this.uiGameHud.Add(score2);
            labels.Add(GamerLabel.Score2, score2);
            Label scoreValue2 = new Label(this.Manager);
            this.uiGameHud.Add(scoreValue2);
            labels.Add(GamerLabel.ScoreValue2, scoreValue2);
            Label level2 = new Label(this.Manager);
            this.uiGameHud.Add(level2);
            labels.Add(GamerLabel.Level2, level2);
            Label levelValue2 = new Label(this.Manager);
            this.uiGameHud.Add(levelValue2);
            labels.Add(GamerLabel.LevelValue2, levelValue2);
            Label token2 = new Label(this.Manager);
            this.uiGameHud.Add(token2);
            labels.Add(GamerLabel.Token2, token2);
            Label tokenValue2 = new Label(this.Manager);
            this.uiGameHud.Add(tokenValue2);
            labels.Add(GamerLabel.TokenValue2, tokenValue2);

            // Holds all sixteen labels under distinct keys, the 1 and 2 sets together.
            this.uiGameHud.Tag = labels;
        }

        #endregion

        #endregion //Methods
    }
}

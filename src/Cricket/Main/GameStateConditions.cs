/*
 * Shows the match conditions screen. The left window holds temperature, cloud cover, wind and
 * humidity, each with an icon, and the right window holds bars for bounce, seam, swing and spin.
 * ProcessInput removes the state as soon as the parent has child states or a set Index, and
 * otherwise handles Escape. In that same case ProcessVisual draws nothing, and it shows a progress
 * message instead when faded out or when another state is on top. Each frame recomputes the layout
 * from the screen size and reads every value from the parent's pitch and cloud.
 */
using System;
using OpenTK.Graphics.ES11;
using Utility.Graphics;
using Cricket.Resources.Maths;
using Utility.Input;
using Cricket.Main.UI;
using Cricket.Resources;
using Cricket.Main.GameObject;

namespace Cricket.Main
{
    [Serializable]
    public class GameStateConditions : GameStateMenu
    {
        public System.Collections.Generic.List<MenuSlider> list = new System.Collections.Generic.List<MenuSlider>();

        public GameStateConditions()
        {
            this.firstRun = true;
        }

        public override void ProcessInput(float ms)
        {
            // Conditions are only shown for a top-level game with no children; otherwise the state
            // pops itself instead of waiting for input.
            if (Parent.Child.Count > 0 || Parent.Index > -1)
            {
                Parent.RemoveState();
                return;
            }

            ProcessESC(false, null, null);
        }

        public override void ProcessVisual(float ms, float ms2)
        {
            if (this.fadedOut)
            {
                // The progress message is visible only for a top-level or parent game that is not
                // quick-simulating.
                UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim, false, false, true);
                return;
            }

            if ((Parent.Child.Count > 0 || Parent.Index != -1))
            {
                return;
            }

            if (Parent.State.Count > 0 && Parent.PeekIntoState.GetType() != typeof(GameStateConditions))
            {
                UICore.ShowProgress(0, 1, "Doing some plumbing", (Parent.Index == -1 || Parent.Child.Count > 0) && !Parent.QuickSim, false, false, true);
                return;
            }

            if (OptionsManager.Instance.QuickSimulation)
            {
                return;
            }

            BackgroundManager.Instance.Draw(this, true);

            UIHeaderManager.Instance.ShowHeader(Pitch.Instance(Parent).Description.Name, true, "Back", true, () =>
            {
                ForceESC(null);
            }, null, false, null, AnimatingOut);

            UICore.DrawWindow(20, 50, (OpenGL.INNER_WIDTH / 2) - 10, OpenGL.INNER_HEIGHT - 30);
            UICore.DrawWindow((OpenGL.INNER_WIDTH / 2) + 10, 50, OpenGL.INNER_WIDTH - 20, OpenGL.INNER_HEIGHT - 30);

            GL.Translate(0, 25, 0);

            // A missing wind vector is replaced by a new vector here and stored on the pitch, so
            // the length and direction checks below never see null.
            if (Pitch.Instance(Parent).Description.Wind == null)
            {
                Pitch.Instance(Parent).Description.Wind = new Cricket.Utility.Maths.Vector3D();
            }

            global::Resources.Fonts.Font font = Theme.DefaultFont;

            // Wind speed is shown as the vector length times ten, truncated, so a length of 1.57
            // reads 15kph. The measured size only feeds the layout below.
            System.Drawing.Size windsz = font.Measure(((int) (Pitch.Instance(Parent).Description.Wind.Length()*10.0f)).ToString() + "kph");

            // text
            int tw = 54;
            int th = 54;
            int textheight = th;
            int totalwidth = textheight + 20 + windsz.Width;

            int margin = 60;

            int aftertempmargin = margin;
            int aftercloudmargin = margin;
            int afterwindmargin = margin;

            tw = 300;
            int margintext = (tw/4);
            th = 54;


            int itemheight = tw;
            // Here x is a vertical coordinate taken from INNER_HEIGHT and y a horizontal one taken
            // from INNER_WIDTH. They are passed y first, and x grows by 20 plus the margin for
            // each new row.
            int x = (OpenGL.INNER_HEIGHT / 2 - itemheight / 2)-20;
            // Centres a row made of a 54-pixel icon, a 20-pixel gap and the wind text within the
            // left quarter of the screen.
            int y = (OpenGL.INNER_WIDTH / 4 - totalwidth / 2);

            OpenGL.SetColour(System.Drawing.Color.White);
            OpenGL.SetColour(System.Drawing.Color.White);

            UICore.RenderTexture(y + 5, x + 5, y + 5 + 54, x + 5 + 54, "texture://./textures/temp.png");

            font.Render(y + textheight + 20, x + margin / 2 + windsz.Height / 2, ((int) Pitch.Instance(Parent).Description.Temperature).ToString() + "C");

            x += 20 + margin;
            OpenGL.SetColour(System.Drawing.Color.White);
            UICore.RenderTexture(y + 5, x + 5, y + 5 + 54, x + 5 + 54, "texture://./textures/cloud.png");

            OpenGL.SetColour(System.Drawing.Color.White);
            // Cloud cover is multiplied by 100 and shown as a percentage; with no Cloud object it
            // reads 0%.
            font.Render(y + textheight + 20, x + aftertempmargin / 2 + windsz.Height / 2, ((int) (Parent.Cloud != null ? Parent.Cloud.CloudCover * 100.0f : 0)).ToString() + "%");


            x += 20 + aftertempmargin;


            OpenGL.SetColour(System.Drawing.Color.White);
            UICore.RenderTexture(y + 5, x + 5, y + 5 + 54, x + 5 + 54, "texture://./textures/wind.png");

            // text
            

            string txt = "";

            // Negative Y gives N, positive Y gives S, negative X gives W and positive X gives E.
            // Wind (-1, 2) reads SW, and a zero component adds no letter.
            if (Pitch.Instance(Parent).Description.Wind.Y < 0)
            {
                txt += "N";
            }
            else if (Pitch.Instance(Parent).Description.Wind.Y > 0)
            {
                txt += "S";
            }

            if (Pitch.Instance(Parent).Description.Wind.X < 0)
            {
                txt += "W";
            }
            else if (Pitch.Instance(Parent).Description.Wind.X > 0)
            {
                txt += "E";
            }

            font.Render(y + textheight + 20, x + aftercloudmargin / 2 + windsz.Height / 2, ((int) (Pitch.Instance(Parent).Description.Wind.Length()*10.0f)).ToString() + "kph " + txt);


            x += 20 + aftercloudmargin;


            OpenGL.SetColour(System.Drawing.Color.White);
            UICore.RenderTexture(y + 5, x + 5, y + 5 + 54, x + 5 + 54, "texture://./textures/rain.png");

            // text
            OpenGL.SetColour(System.Drawing.Color.White);
            font.Render(y + textheight + 20, x + afterwindmargin / 2 + windsz.Height / 2, ((int) Pitch.Instance(Parent).Description.Humidity).ToString() + "%");

            tw = 390;
            // In the right window each bar's full length is half the screen width less 60, and
            // rows step down in 50-pixel increments.
            itemheight = OpenGL.INNER_WIDTH / 2 - 60;
            x = OpenGL.INNER_HEIGHT / 2 - tw / 2;
            y = OpenGL.INNER_WIDTH * 3 / 4 - itemheight / 2 - 5;

            x -= 20;
            OpenGL.SetColour(System.Drawing.Color.White);
            font.Render(y + itemheight / 2 - font.Measure("BOUNCE").Width / 2, x + 20 + windsz.Height / 2, "BOUNCE");

            x += 50;

            float factor = Parent.PitchDescription.Bounce;

            // Each factor is clamped to 0.8 to 1.2 before it is mapped to a bar fraction.
            if (factor < 0.8f)
            {
                factor = 0.8f;
            }

            if (factor > 1.2f)
            {
                factor = 1.2f;
            }

            // Bounce maps onto 0.5 to 1.0 rather than 0 to 1: a Bounce of 1.0 gives 0.75 and shows
            // 75, and the minimum of 0.8 still shows 50.
            float perc = 0.5f + ((factor - 0.8f) / 0.4f) * 0.5f;

            // The bar is skipped when it would be 9 pixels long or less, but the number is still
            // drawn.
            if (perc * itemheight > 9)
            {
                UICore.DrawProgress(y, x, y + (int) (perc * itemheight), x + 40);
            }

            string value = ((int) (perc * 100)).ToString();
            OpenGL.SetColour(System.Drawing.Color.White);
            font.Render(y + itemheight / 2 - font.Measure(value).Width / 2, x + 20 + windsz.Height / 2, value);

            x += 50;

            OpenGL.SetColour(System.Drawing.Color.White);
            font.Render(y + itemheight / 2 - font.Measure("SEAM").Width / 2, x + 20 + windsz.Height / 2, "SEAM");

            x += 50;

            factor = Parent.PitchDescription.Seam;

            if (factor < 0.8f)
            {
                factor = 0.8f;
            }

            if (factor > 1.2f)
            {
                factor = 1.2f;
            }

            // Seam, swing and spin map the clamped range onto 0 to 1, so a value of 1.0 shows 50
            // and 0.8 shows 0 with no bar.
            perc = (factor - 0.8f) / 0.4f;
            if (perc * itemheight > 9)
            {
                UICore.DrawProgress(y, x, y + (int) (perc * itemheight), x + 40);
            }

            value = ((int) (perc * 100)).ToString();

            OpenGL.SetColour(System.Drawing.Color.White);
            font.Render(y + itemheight / 2 - font.Measure(value).Width / 2, x + 20 + windsz.Height / 2, value);
            x += 50;

            OpenGL.SetColour(System.Drawing.Color.White);
            font.Render(y + itemheight / 2 - font.Measure("SWING").Width / 2, x + 20 + windsz.Height / 2, "SWING");

            x += 50;

            factor = Parent.PitchDescription.Swing;

            if (factor < 0.8f)
            {
                factor = 0.8f;
            }

            if (factor > 1.2f)
            {
                factor = 1.2f;
            }

            perc = (factor - 0.8f) / 0.4f;
            if (perc * itemheight > 9)
            {
                UICore.DrawProgress(y, x, y + (int) (perc * itemheight), x + 40);
            }

            value = ((int) (perc * 100)).ToString();

            OpenGL.SetColour(System.Drawing.Color.White);
            font.Render(y + itemheight / 2 - font.Measure(value).Width / 2, x + 20 + windsz.Height / 2, value);
            x += 50;

            OpenGL.SetColour(System.Drawing.Color.White);
            font.Render(y + itemheight / 2 - font.Measure("SPIN").Width / 2, x + 20 + windsz.Height / 2, "SPIN");

            x += 50;

            factor = Parent.PitchDescription.Spin;

            if (factor < 0.8f)
            {
                factor = 0.8f;
            }

            if (factor > 1.2f)
            {
                factor = 1.2f;
            }

            perc = (factor - 0.8f) / 0.4f;
            if (perc * itemheight > 9)
            {
                UICore.DrawProgress(y, x, y + (int) (perc * itemheight), x + 40);
            }

            value = ((int) (perc * 100)).ToString();

            OpenGL.SetColour(System.Drawing.Color.White);
            font.Render(y + itemheight / 2 - font.Measure(value).Width / 2, x + 20 + windsz.Height / 2, value);
            x += 50;

            // Undoes the earlier 25-pixel translate, so the back button and any later drawing use
            // the untranslated position.
            GL.Translate(0, -25, 0);
            RenderBack(ms);

            // The fade-in runs once after a fade, and then the flag is cleared.
            if (faded)
            {
                faded = false;
                ModalRenderFadeIn(null, null, false);
            }
        }
    }
}

/*
 * Presents four radio buttons for choosing a scan orientation and maps the checked one to a
 * RotationEffectAngle, both for reading and for setting. The constructor builds the buttons, then
 * gives them localized labels. Each button's CheckedChanged handler forwards to ValueChanged, with
 * this control as sender.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DocumentCapture
{
    public partial class RotationControl : EffectControl
    {
        private EventHandler valueChanged;

        public RotationControl()
        {
            // Must run first, because the buttons whose Text is set below are created there.
            InitializeComponent();
            noRotRadio.Text = Properties.Resources.ScanOrientation_0;
            ccwRadio.Text = Properties.Resources.ScanOrientation_Left90;
            clockwiseRadio.Text = Properties.Resources.ScanOrientation_Right90;
            invRadio.Text = Properties.Resources.ScanOrientation_180;
        }

        public RotationEffectAngle Angle
        {
            get
            {
                // Buttons are tested in a fixed order, so the first checked one decides the
                // result.
                if (noRotRadio.Checked)
                {
                    return RotationEffectAngle.None;
                }
                else if (ccwRadio.Checked)
                {
                    return RotationEffectAngle.CounterClockwise;
                }
                else if (clockwiseRadio.Checked)
                {
                    return RotationEffectAngle.Clockwise;
                }
                else if (invRadio.Checked)
                {
                    return RotationEffectAngle.Rot180;
                }
                else
                {
                    // Reached only when no button is checked; it falls back to None, as the
                    // setter's default does.
                    return RotationEffectAngle.None;
                }
            }
            set
            {
                switch (value)
                {
                    // None, and any value not matched below, checks noRotRadio. Setting the angle
                    // that is already checked leaves Checked unchanged, so no ValueChanged is
                    // raised.
                    default:
                        noRotRadio.Checked = true;
                        break;
                    case RotationEffectAngle.CounterClockwise:
                        ccwRadio.Checked = true;
                        break;
                    case RotationEffectAngle.Clockwise:
                        clockwiseRadio.Checked = true;
                        break;
                    case RotationEffectAngle.Rot180:
                        invRadio.Checked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Handlers are kept in valueChanged and raised with this control as sender.
        /// </summary>
        public event EventHandler ValueChanged
        {
            // Delegate.Remove returns null once the last handler is gone, so valueChanged can be
            // null again later.
            add { valueChanged = (EventHandler)Delegate.Combine(valueChanged, value); }
            remove { valueChanged = (EventHandler)Delegate.Remove(valueChanged, value); }
        }

        #region Events

        /// <summary>
        /// Checking one button clears the others, so each change raises ValueChanged twice: once for
        /// the cleared button and once for the checked one. Listeners should read Angle rather than
        /// count calls.
        /// </summary>
        private void noRotRadio_CheckedChanged(object sender, EventArgs e)
        {
            // Without subscribers valueChanged is null, so the call is skipped.
            if (valueChanged != null)
            {
                valueChanged(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Forwards exactly as noRotRadio_CheckedChanged does; listeners cannot tell which button
        /// changed.
        /// </summary>
        private void clockwiseRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (valueChanged != null)
            {
                valueChanged(this, System.EventArgs.Empty);
            }
        }

        private void ccwRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (valueChanged != null)
            {
                valueChanged(this, System.EventArgs.Empty);
            }
        }

        private void invRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (valueChanged != null)
            {
                valueChanged(this, System.EventArgs.Empty);
            }
        }


        #endregion
    }
}

using ElviLorLib;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="EncLabel" />
    /// </summary>
    public class EncLabel : IChartLabel
    {
        /// <summary>
        /// Defines the Text
        /// </summary>
        public string Text;

        /// <summary>
        /// Defines the TextColor
        /// </summary>
        public Color TextColor;

        /// <summary>
        /// Defines the Encoding
        /// </summary>
        public TextEncoding Encoding;

        /// <summary>
        /// Defines the Position
        /// </summary>
        public TextPosition Position;

        /// <summary>
        /// Defines the Size
        /// </summary>
        public int Size;

        /// <summary>
        /// Defines the _owner
        /// </summary>
        internal uint _owner;

        /// <summary>
        /// Defines the _owner_order
        /// </summary>
        internal uint _owner_order;

        /// <summary>
        /// Defines the _index
        /// </summary>
        internal int _index;

        /// <summary>
        /// Defines the _is_show
        /// </summary>
        private bool _is_show;

        /// <summary>
        /// Defines the _paint
        /// </summary>
        EncPaint _paint;

        /// <summary>
        /// Initializes a new instance of the <see cref="EncLabel"/> class.
        /// </summary>
        public EncLabel()
        {
            // Defaults are empty UTF-8 text in black, placed in the middle, with size 0. The label
            // is visible and has no owner yet.
            this.Text = "";
            this.TextColor = Colors.Black;
            this.Encoding = TextEncoding.UTF8;
            this.Position = TextPosition.MIDDLE;
            this.Size = 0;
            // uint.MaxValue means there is no owner. SetOwner replaces it.
            this._owner = uint.MaxValue;
            this._owner_order = uint.MaxValue;
            this._index = 0;
            this._is_show = true;
        }

        /// <summary>
        /// The SetPaint
        /// </summary>
        /// <param name="paint">The paint<see cref="EncPaint"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public virtual bool SetPaint(EncPaint paint)
        {
            this._paint = paint;
            return true;
        }

        /// <summary>
        /// The SetOwner
        /// </summary>
        /// <param name="id">The id<see cref="uint"/></param>
        /// <param name="order">The order<see cref="int"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public virtual bool SetOwner(uint id, int order)
        {
            this._owner = id;
            // The cast keeps the bit pattern, so an order of -1 is stored as uint.MaxValue, the
            // same value as "no order".
            this._owner_order = (uint)order;
            return true;
        }

        /// <summary>
        /// The SetOwner
        /// </summary>
        /// <param name="id">The id<see cref="uint"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public virtual bool SetOwner(uint id)
        {
            // Binds the label to an owner ID only. The order becomes -1, which is stored as
            // uint.MaxValue.
            return this.SetOwner(id, -1);
        }

        /// <summary>
        /// The SetOwner
        /// </summary>
        /// <param name="owner">The owner<see cref="IChartObject"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public virtual bool SetOwner(IChartObject owner)
        {
            // A null owner leaves the current owner unchanged and returns false.
            if (owner == null)
                return false;

            return this.SetOwner(owner.ID, owner.Order);
        }

        /// <summary>
        /// IsShow
        /// </summary>
        public virtual bool IsShow
        {
            get { return this._is_show; }
            set { this._is_show = value; }
        }

        /// <summary>
        /// Gets or sets the object Index that is a unique identifier.
        /// </summary>
        public virtual int Index
        {
            get { return this._index; }
            set { this._index = value; }
        }

        #region Dispose and Destructors
        /// <summary>
        /// The cleanup.
        /// </summary>
        /// <param name="disposing">The disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

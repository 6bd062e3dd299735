/*
 * Hosts a COM ActiveX control, named by its class id, inside Windows Forms and passes its one
 * method and its point event through. Once the host has a window, AxHost calls AttachInterfaces,
 * which stores the control's interface in ocx. It then calls CreateSink, which connects a
 * multicaster to the control's event interface and keeps the cookie that DetachSink uses to
 * disconnect. Every call made while ocx is null throws InvalidActiveXStateException, so the
 * control has to be placed on a created form first. TPDPoint subscribers live in one delegate
 * field, which RaiseOnTPDPoint invokes.
 */
namespace AxTPDFilterLib
{

    [System.ComponentModel.DefaultEvent("TPDPoint")] 
    [System.ComponentModel.DesignTimeVisibleAttribute(true)]
    [System.Windows.Forms.AxHost.ClsidAttribute("{e0932481-a6f2-4eda-bb0a-0757c486aff6}")]
    public class AxTPDFilter : System.Windows.Forms.AxHost
    {
        
        private TPDFilterLib._DTPDFilter ocx;
        
        private AxTPDFilterEventMulticaster eventMulticaster;
        
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
        
        private _DTPDFilterEvents_TPDPointEventHandler tpdPointHandler;
        
        /// <summary>
        /// Passes AxHost the same class id as ClsidAttribute and hands it AboutBox for its
        /// about-box verb.
        /// </summary>
        public AxTPDFilter() : 
                base("e0932481-a6f2-4eda-bb0a-0757c486aff6")
        {
            this.SetAboutBoxDelegate(new System.Windows.Forms.AxHost.AboutBoxDelegate(this.AboutBox));
        }

        public event _DTPDFilterEvents_TPDPointEventHandler TPDPoint
        {
            // Add and remove both lock the instance, so subscriptions from different threads do
            // not lose each other's changes to the shared handler field.
            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.tpdPointHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.tpdPointHandler -= value;
            }
        }

        /// <summary>
        /// szFileName goes to the control by reference, so the control may replace it; inrFormat
        /// and the returned int pass through unchanged.
        /// </summary>
        public virtual int ReadRawFile(ref string szFileName, int inrFormat)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ReadRawFile", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.ReadRawFile(ref szFileName, inrFormat);
        }
        
        public virtual void AboutBox()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AboutBox", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AboutBox();
        }
        
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxTPDFilterEventMulticaster(this);
                // If connecting throws, the exception is dropped, and TPDPoint then never fires
                // while the control itself still works.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(TPDFilterLib._DTPDFilterEvents));
            }
            catch (System.Exception )
            {
            }
        }
        
        protected override void DetachSink()
        {
            try
            {
                this.cookie.Disconnect();
            }
            catch (System.Exception )
            {
            }
        }
        
        protected override void AttachInterfaces()
        {
            try
            {
                this.ocx = ((TPDFilterLib._DTPDFilter)(this.GetOcx()));
            }
            catch (System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Invokes the subscribers on the calling thread and does nothing when there are none.
        /// </summary>
        internal void RaiseOnTPDPoint(object sender, _DTPDFilterEvents_TPDPointEvent e)
        {
            if ((this.tpdPointHandler != null))
            {
                this.tpdPointHandler(sender, e);
            }
        }
    }

    /// <summary>
    /// Holds the seven values of one point as public fields, in the order the constructor takes
    /// them.
    /// </summary>
    public class _DTPDFilterEvents_TPDPointEvent
    {
        
        public int lngX;
        
        public int lngY;
        
        public int lngZ;
        
        public int lngType;
        
        public int lngPressure;
        
        public int lngExtended;
        
        public int lngResolution;

        public _DTPDFilterEvents_TPDPointEvent(int lngX, int lngY, int lngZ, int lngType, int lngPressure, int lngExtended, int lngResolution)
        {
            this.lngX = lngX;
            this.lngY = lngY;
            this.lngZ = lngZ;
            this.lngType = lngType;
            this.lngPressure = lngPressure;
            this.lngExtended = lngExtended;
            this.lngResolution = lngResolution;
        }
    }
    
    public delegate void _DTPDFilterEvents_TPDPointEventHandler(object sender, _DTPDFilterEvents_TPDPointEvent e);
}

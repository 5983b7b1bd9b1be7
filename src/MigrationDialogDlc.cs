/*
 * Provides the migration dialog as a framework view. The Control getter creates a MigrationDialog
 * bound to this DLC on first access and returns the same instance afterwards. GetService answers
 * IDlc and IView requests with this object, and the remaining members store the working context
 * and device strings or do nothing.
 */
using System;
using System.Windows.Forms;

using Siemens.Automation.Basics;
using Siemens.Automation.FrameApplication;

namespace Siemens.Automation.S7200Converter
{
	/// <summary>
	/// Acts as its own IDlc, IView and service provider; device name, firmware version and order
	/// number are plain stored values that the dialog can read through the reference it is given.
	/// </summary>
	internal class MigrationDialogDlc : IDlc, IView, IServiceProvider
	{
        private Control m_ViewControl;
        private string m_DeviceName;
        private string m_FirmwareVersion;
        private string m_OrderNumber;
        private IWorkingContext m_WorkingContext;

        #region IDlc Members

        public bool Attach(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
            return true;
        }

        public string ClassName
        {
            get { return this.GetType().ToString(); }
        }

        /// <summary>
        /// Cloning is not supported; null is returned.
        /// </summary>
        public IDlc Clone(IWorkingContext workingContext)
        {
            return null;
        }

        public void Detach()
        {
        }

        public void PostAttach()
        {
        }

        public void PreDetach()
        {
        }

        public IWorkingContext WorkingContext
        {
            get
            {
                return m_WorkingContext;
            }
        }

        public PreDetachResults CanUnload
        {
            get { return PreDetachResults.CanUnload; }
        }

        /// <summary>
        /// The view never refuses to close, and Close does nothing.
        /// </summary>
        public bool CanClose()
        {
            return true; 
        }

        public void Close()            
        {
            
        }

        public Control Control
        {
            get
            {
                // Because creation is lazy, the dialog is built on whichever thread first reads
                // Control, and every later read returns that same instance.
                if (m_ViewControl == null)
                {
					m_ViewControl = new MigrationDialog(this);
                }

                return m_ViewControl; 
            }
        }

        public void SetDomainLogic(IViewDomainLogic domainLogic)
        {
        }

        public void SetPayload(object payload)
        {
        }

        public string DeviceName
        {
            get
            {
                return m_DeviceName;
            }
            set
            {
                m_DeviceName = value;
            }
        }

        public string FirmwareVersion
        {
            get
            {
                return m_FirmwareVersion;
            }
            set
            {
                m_FirmwareVersion = value;
            }
        }

        public string OrderNumber
        {
            get
            {
                return m_OrderNumber;
            }
            set
            {
                m_OrderNumber = value;
            }
        }

        /// <summary>
        /// No frame is kept: the getter always returns null and the setter ignores its value.
        /// </summary>
        public IViewFrame ViewFrame
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

		/// <summary>
		/// Any other requested type, including IServiceProvider itself, yields null.
		/// </summary>
		public virtual object GetService(Type serviceType)
		{
            if( serviceType == typeof(IDlc))
            {
                return this;
            }
            else if (serviceType == typeof(IView))
            {
                return this; 
            }

            return null;
		}
		#endregion
	}
}

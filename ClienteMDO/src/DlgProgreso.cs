/*
 * Progress dialog for one send. The constructor subscribes to the socket's progress and completion
 * events, and showing the form hands the send to the socket. Each progress event copies the send's
 * Completado into the bar, and the completion event unsubscribes and closes the form. Cancel only
 * raises a flag on the send, and the dialog still waits for the completion event before it closes.
 */
using System;
using System.Windows.Forms;
using Comunicaciones;

namespace ClienteMDO
{
    /// <summary>
    /// Muestra el progreso de un envío y permite cancelarlo. El envío se pone en cola
    /// al mostrarse el diálogo, que se cierra cuando el envío termina.
    /// </summary>
    public class DlgProgreso : System.Windows.Forms.Form
    {
        private Envio m_Envio;
        private SocketMDO m_Socket;

        /// <summary>
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbTitulo;
        private System.Windows.Forms.ProgressBar pbProgreso;
        private System.Windows.Forms.Button btCancelar;

        public DlgProgreso(Envio unEnvio, SocketMDO unSocket)
        {
            InitializeComponent();

            m_Envio = unEnvio;
            m_Socket = unSocket;
            m_Envio.Owner = this;
            lbTitulo.Text = m_Envio.Titulo;

            // Subscribing here, before Shown hands over the send, means no progress or completion
            // event is missed.
            m_Socket.OnPorcentajeCompletado += new SocketMDO.EventoSinParametros(onPorcentajeCompletado);
            m_Socket.OnEnvioCompletado += new SocketMDO.EventoSinParametros(onEnvioCompletado);
        }

        /// <summary>
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms
        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbTitulo = new System.Windows.Forms.Label();
            this.pbProgreso = new System.Windows.Forms.ProgressBar();
            this.btCancelar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbTitulo
            // 
            this.lbTitulo.AutoEllipsis = true;
            this.lbTitulo.Location = new System.Drawing.Point(12, 12);
            this.lbTitulo.Name = "lbTitulo";
            this.lbTitulo.Size = new System.Drawing.Size(360, 20);
            this.lbTitulo.TabIndex = 0;
            this.lbTitulo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pbProgreso
            // 
            this.pbProgreso.Location = new System.Drawing.Point(12, 38);
            this.pbProgreso.Name = "pbProgreso";
            this.pbProgreso.Size = new System.Drawing.Size(360, 23);
            this.pbProgreso.TabIndex = 1;
            // 
            // btCancelar
            // 
            this.btCancelar.Location = new System.Drawing.Point(297, 72);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new System.Drawing.Size(75, 23);
            this.btCancelar.TabIndex = 2;
            this.btCancelar.Text = "&Cancelar";
            this.btCancelar.UseVisualStyleBackColor = true;
            this.btCancelar.Click += new System.EventHandler(this.btCancelar_Click);
            // 
            // DlgProgreso
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancelar;
            this.ClientSize = new System.Drawing.Size(384, 107);
            this.Controls.Add(this.lbTitulo);
            this.Controls.Add(this.pbProgreso);
            this.Controls.Add(this.btCancelar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgProgreso";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enviando libro";
            this.Shown += new System.EventHandler(this.DlgProgreso_Shown);
            this.ResumeLayout(false);

        }
        #endregion

        private void DlgProgreso_Shown(object sender, EventArgs e)
        {
            m_Socket.Enviar(m_Envio);
        }

        private void onPorcentajeCompletado(SocketMDO sender)
        {
            // The ProgressBar keeps its default range of 0 to 100, so Completado must stay within
            // it or setting Value throws.
            pbProgreso.Value = m_Envio.Completado;
        }

        // También llega tras un envío cancelado
        private void onEnvioCompletado(SocketMDO sender)
        {
            // Removing with a new delegate works because delegates compare by target and method;
            // without it the socket would keep calling handlers on a closed form.
            m_Socket.OnPorcentajeCompletado -= new SocketMDO.EventoSinParametros(onPorcentajeCompletado);
            m_Socket.OnEnvioCompletado -= new SocketMDO.EventoSinParametros(onEnvioCompletado);
            Close();
        }

        private void btCancelar_Click(object sender, EventArgs e)
        {
            // The Esc key also lands here, since btCancelar is the form's CancelButton.
            m_Envio.EnvioCancelado = true;
        }
    }
}

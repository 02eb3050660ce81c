/*
 * Lists the books found in a chosen folder and sends the selected one over a SocketMDO connection,
 * together with the link, bookmark-file and navigation-node types of the book model. Form1 fills a
 * sorted list from Biblioteca.Titulos, keeping only FicheroNavegacion and FileInfo entries, and on
 * send wraps the item in EnvioLibroDaisy or EnvioLibroZip; PrepararEnvio must return 1 before
 * DlgProgreso is shown. EnvioLibroZip sends a space question, then a title frame, a create-file
 * frame, data chunks interleaved with percentage frames, an exit-file frame and finally a cancel
 * or completed frame. FicheroMarcas keeps marks and the reading position as Base64-encoded UTF-8
 * strings in Marcas.xml and Posicion.xml under CarpetaMarcas. NodoPagina and NodoSeccion point at
 * each other through Pagina and Seccion, and each returns itself for its own kind.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Text;
using ClienteMDO.Properties;
using Comunicaciones;

namespace ClienteMDO
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Reloaded by every call to ActualizarListaLibros; its Titulos supplies the list box
		/// items.
		/// </summary>
		private Biblioteca m_Biblioteca = new Biblioteca();
		/// <summary> 
		/// Variable del diseñador requerida.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TextBox tbCarpeta;
		private System.Windows.Forms.ListBox lbListaLibros;
		private System.Windows.Forms.Button btSeleccionarCarpeta;
		private System.Windows.Forms.FolderBrowserDialog dlgSeleccionarCarpeta;
		private System.Windows.Forms.Button btEnviar;
		private System.Windows.Forms.Button btCerrar;
		private Comunicaciones.SocketMDO socketMDO1;
		private System.Windows.Forms.Label label2;

		/// <summary>
		/// The socket is switched on only after InitializeComponent, which leaves SocketActivo
		/// false, so the events wired there are already in place when it starts.
		/// </summary>
		public Form1()
		{
			InitializeComponent();

			socketMDO1.SocketActivo = true;
			ActualizarListaLibros(ClienteMDO.Properties.Settings.Default.CarpetaDefecto);

		}

		/// <summary> 
		/// Limpiar los recursos que se estén utilizando.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Código generado por el Diseñador de Windows Forms
		/// <summary>
		/// Método necesario para admitir el Diseñador. No se puede modificar
		/// el contenido del método con el editor de código.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.label1 = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.lbListaLibros = new System.Windows.Forms.ListBox();
			this.socketMDO1 = new Comunicaciones.SocketMDO();
			this.tbCarpeta = new System.Windows.Forms.TextBox();
			this.btSeleccionarCarpeta = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.btEnviar = new System.Windows.Forms.Button();
			this.btCerrar = new System.Windows.Forms.Button();
			this.dlgSeleccionarCarpeta = new System.Windows.Forms.FolderBrowserDialog();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(0, 40);
			this.label1.Margin = new System.Windows.Forms.Padding(0, 15, 0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(113, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "C&arpeta seleccionada:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.lbListaLibros, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.socketMDO1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.tbCarpeta, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.btSeleccionarCarpeta, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.label2, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.btEnviar, 0, 5);
			this.tableLayoutPanel1.Controls.Add(this.btCerrar, 1, 5);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(8, 8);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 6;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(577, 284);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// lbListaLibros
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.lbListaLibros, 2);
			this.lbListaLibros.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbListaLibros.FormattingEnabled = true;
			this.lbListaLibros.IntegralHeight = false;
			this.lbListaLibros.Location = new System.Drawing.Point(0, 114);
			this.lbListaLibros.Margin = new System.Windows.Forms.Padding(0, 5, 0, 0);
			this.lbListaLibros.Name = "lbListaLibros";
			this.lbListaLibros.Size = new System.Drawing.Size(577, 137);
			this.lbListaLibros.Sorted = true;
			this.lbListaLibros.TabIndex = 5;
			this.lbListaLibros.SelectedIndexChanged += new System.EventHandler(this.lbListaLibros_SelectedIndexChanged);
			// 
			// socketMDO1
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.socketMDO1, 2);
			this.socketMDO1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.socketMDO1.Location = new System.Drawing.Point(0, 0);
			this.socketMDO1.Margin = new System.Windows.Forms.Padding(0);
			this.socketMDO1.ModoCliente = false;
			this.socketMDO1.ModoServidor = true;
			this.socketMDO1.Name = "socketMDO1";
			this.socketMDO1.Padding = new System.Windows.Forms.Padding(5);
			this.socketMDO1.PuertoTCP = 12348;
			this.socketMDO1.PuertoUDP = 12346;
			this.socketMDO1.Size = new System.Drawing.Size(577, 25);
			this.socketMDO1.SocketActivo = false;
			this.socketMDO1.TabIndex = 0;
			this.socketMDO1.OnEsperandoConexion += new Comunicaciones.SocketMDO.EventoSinParametros(this.onSocketEsperando);
			this.socketMDO1.OnConectado += new Comunicaciones.SocketMDO.EventoSinParametros(this.onSocketConectado);
			// 
			// tbCarpeta
			// 
			this.tbCarpeta.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbCarpeta.Location = new System.Drawing.Point(0, 58);
			this.tbCarpeta.Margin = new System.Windows.Forms.Padding(0, 5, 0, 0);
			this.tbCarpeta.Name = "tbCarpeta";
			this.tbCarpeta.ReadOnly = true;
			this.tbCarpeta.Size = new System.Drawing.Size(443, 20);
			this.tbCarpeta.TabIndex = 2;
			// 
			// btSeleccionarCarpeta
			// 
			this.btSeleccionarCarpeta.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btSeleccionarCarpeta.Location = new System.Drawing.Point(451, 58);
			this.btSeleccionarCarpeta.Margin = new System.Windows.Forms.Padding(8, 5, 0, 0);
			this.btSeleccionarCarpeta.Name = "btSeleccionarCarpeta";
			this.btSeleccionarCarpeta.Size = new System.Drawing.Size(126, 23);
			this.btSeleccionarCarpeta.TabIndex = 3;
			this.btSeleccionarCarpeta.Text = "&Seleccionar carpeta";
			this.btSeleccionarCarpeta.UseVisualStyleBackColor = true;
			this.btSeleccionarCarpeta.Click += new System.EventHandler(this.btSeleccionarCarpeta_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(0, 96);
			this.label2.Margin = new System.Windows.Forms.Padding(0, 15, 0, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(71, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "&Lista de libros";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btEnviar
			// 
			this.btEnviar.Enabled = false;
			this.btEnviar.Location = new System.Drawing.Point(0, 261);
			this.btEnviar.Margin = new System.Windows.Forms.Padding(0, 10, 0, 0);
			this.btEnviar.Name = "btEnviar";
			this.btEnviar.Size = new System.Drawing.Size(75, 23);
			this.btEnviar.TabIndex = 6;
			this.btEnviar.Text = "&Enviar";
			this.btEnviar.UseVisualStyleBackColor = true;
			this.btEnviar.Click += new System.EventHandler(this.btEnviar_Click);
			// 
			// btCerrar
			// 
			this.btCerrar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btCerrar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCerrar.Location = new System.Drawing.Point(502, 261);
			this.btCerrar.Margin = new System.Windows.Forms.Padding(5, 10, 0, 0);
			this.btCerrar.Name = "btCerrar";
			this.btCerrar.Size = new System.Drawing.Size(75, 23);
			this.btCerrar.TabIndex = 7;
			this.btCerrar.Text = "&Cerrar";
			this.btCerrar.UseVisualStyleBackColor = true;
			this.btCerrar.Click += new System.EventHandler(this.btCerrar_Click);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCerrar;
			this.ClientSize = new System.Drawing.Size(593, 300);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Form1";
			this.Padding = new System.Windows.Forms.Padding(8);
			this.Text = "Gestor Lumen de libros DAISY";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Starts the dialog at the current folder; on OK the choice is saved to the settings
		/// before the list is rebuilt, so the next start reopens the same folder.
		/// </summary>
		private void btSeleccionarCarpeta_Click(object sender, System.EventArgs e)
		{
			dlgSeleccionarCarpeta.SelectedPath = tbCarpeta.Text;
			if (dlgSeleccionarCarpeta.ShowDialog() == DialogResult.OK)
			{
				Settings.Default.CarpetaDefecto = dlgSeleccionarCarpeta.SelectedPath;
				Settings.Default.Save();

				ActualizarListaLibros(Settings.Default.CarpetaDefecto);
			}
		}

		/// <summary>
		/// Any exception from the search or the loop is swallowed, leaving whatever items were
		/// added so far; either way the selection is cleared and Enviar is disabled.
		/// </summary>
		private void ActualizarListaLibros(String Carpeta)
		{
			try
			{
				lbListaLibros.Items.Clear();
				tbCarpeta.Text = Carpeta;
				m_Biblioteca.BuscarLibros(Carpeta);

				// Entries of any type other than FicheroNavegacion or FileInfo are left out, so
				// btEnviar_Click only ever sees those two types.
				foreach (Object unLibro in m_Biblioteca.Titulos)
				{
					if (unLibro is FicheroNavegacion)
					{
						lbListaLibros.Items.Add(unLibro);
					}
					else if (unLibro is FileInfo)
					{
						lbListaLibros.Items.Add(unLibro);
					}
				}
			}
			catch (Exception)
			{
			}
			lbListaLibros.SelectedIndex = -1;
			btEnviar.Enabled = false;
		}

		private void lbListaLibros_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btEnviar.Enabled = EstadoBotonEnviar;
		}

		/// <summary>
		/// Send is allowed only while the socket reports Conectado and an item is selected; it is
		/// recomputed on selection change and on both socket events.
		/// </summary>
		private bool EstadoBotonEnviar
		{
			get
			{
				return (socketMDO1.Conectado && (lbListaLibros.SelectedItem != null));
			}
		}

		/// <summary>
		/// PrepararEnvio runs before any data goes out; if it returns anything but 1 (no space or
		/// no reply), no progress dialog opens and nothing more is sent.
		/// </summary>
		private void btEnviar_Click(object sender, System.EventArgs e)
		{
			Envio unEnvio;
			Object unLibro = lbListaLibros.SelectedItem;
			if (unLibro is FicheroNavegacion)
				unEnvio = new EnvioLibroDaisy((FicheroNavegacion)unLibro);
			else if (unLibro is FileInfo)
				unEnvio = new EnvioLibroZip((FileInfo)unLibro);
			else
				unEnvio = null;
			if (unEnvio != null)
			{
				if (unEnvio.PrepararEnvio(socketMDO1) == 1)
				{
					DlgProgreso unDlg = new DlgProgreso(unEnvio, socketMDO1);
					unDlg.ShowDialog();
				}
			}
		}

		private void onSocketConectado(SocketMDO sender)
		{
			btEnviar.Enabled = EstadoBotonEnviar;
		}

		private void onSocketEsperando(SocketMDO sender)
		{
			btEnviar.Enabled = EstadoBotonEnviar;
		}

		/// <summary>
		/// btCerrar is the form's CancelButton, so pressing Esc also lands here; the socket is
		/// switched off before the form closes.
		/// </summary>
		private void btCerrar_Click(object sender, System.EventArgs e)
		{
			socketMDO1.SocketActivo = false;
			Close();
		}
	}

	/// <summary>
	/// Representa un enlace o link a otro nodo en un fichero
	/// </summary>
	public class Enlace
	{
		private string m_Carpeta;
		private string m_FicheroDestino;
		private string m_IdDestino;

		/// <summary>
		/// Only '#' splits a link, and only the part before it is used, through
		/// POS_FICHERO_DESTINO.
		/// </summary>
		private static Char[] Separadores = {'#'};
		private const int POS_FICHERO_DESTINO = 0;
		private const int POS_ID_DESTINO = 0;

		/// <summary>
		/// With Carpeta "C:\libro" and dst "cap1.smil#p3", Fichero is "cap1.smil" and IDDestino is
		/// "C:\libro\cap1.smil#p3"; with no '#', Fichero is the whole dst.
		/// </summary>
		public Enlace(String Carpeta, String dst)
		{
			String[] sl = dst.Split(Separadores);
			m_Carpeta =  Carpeta;
			m_FicheroDestino = sl[POS_FICHERO_DESTINO];
			m_IdDestino= m_Carpeta + @"\" + dst;
		}

		public string Fichero
		{
			get { return m_FicheroDestino; }
		}

		public string IDDestino
		{
			get { return m_IdDestino; }
		}

		public string Carpeta
		{
			get { return m_Carpeta; }
			set { m_Carpeta = value; }
		}
	}

	/// <summary>
	/// FicheroMarcas
	/// </summary>
	class FicheroMarcas : FicheroXML
	{
		/// <summary>
		/// Must be set through CarpetaMarcas before any load or save, since each path is built as
		/// this folder plus a backslash plus the file name.
		/// </summary>
		private string				m_CarpetaMarcas;
		private TablaNodosDaisy		m_TablaMarcas;
		private	const string		m_FicheroMarcas = "Marcas.xml";
		private const string		m_FicheroPosicion= "Posicion.xml";

		private const string         XMLNodoMarca = "mdo_marca";
		private const string         XMLNodoMarcaStart = "<mdo_marca src=\"";
		private const string         XMLNodoMarcaEnd   = "\"/>";


		
		protected override void Inicializar()
		{
			if (m_TablaMarcas != null)
				m_TablaMarcas.Inicializar();
		}

		protected override void ProcesarInicioNodo()
		{
			// The node name is compared ignoring case; the src attribute is stored Base64-encoded
			// and decoded here.
			if( string.Compare( m_Reader.Name, XMLNodoMarca, true ) == 0 )
			{
				string unMarca = DescodificarCadena(m_Reader.GetAttribute( "src" ));
				if (unMarca != null)
				{
					NodoMarca unNodoMarca = new NodoMarca();
					unNodoMarca.Id = unMarca;
					m_TablaMarcas.Agregar(unNodoMarca);
				}
			}			
		}

		protected override bool ProcesarFinNodo()
		{
			return true;
		}

		protected override void ProcesarTexto()
		{

		}

		protected override void FicheroProcesado()
		{
		}


		/// <summary>
		/// The table is stored before parsing so that Inicializar and ProcesarInicioNodo add marks
		/// to it.
		/// </summary>
		public TRes ProcesarFicheroMarcas(TablaNodosDaisy tablaMarcas)
		{
			m_TablaMarcas = tablaMarcas;
			return ProcesarFichero(m_CarpetaMarcas,m_FicheroMarcas);
		}

		/// <summary>
		/// Overwrites Marcas.xml as a flat &lt;marcas&gt; list with one mdo_marca line per node;
		/// exceptions from the writer are not caught here.
		/// </summary>
		public void GuardarMarcas(TablaNodosDaisy tablaMarcas)
		{
			using (StreamWriter srFichero = new StreamWriter(m_CarpetaMarcas + @"\" + m_FicheroMarcas))
			{
				srFichero.WriteLine("<marcas>");
				foreach(NodoMarca unNodoMarca in tablaMarcas.ListaNodos)
				{
					// Each value is the Id of the mark's Destino, encoded so it sits safely inside
					// the quoted attribute.
					srFichero.WriteLine(XMLNodoMarcaStart + CodificarCadena(unNodoMarca.Destino.Id) + XMLNodoMarcaEnd);
				}
				srFichero.WriteLine("</marcas>");
			}
		}

		/// <summary>
		/// Failures (missing folder, access denied) are ignored, so the last saved position just
		/// stays as it was.
		/// </summary>
		public void GuardarPosicion(NodoAudio posicion)
		{
			try
			{
				File.WriteAllText(m_CarpetaMarcas + @"\" + m_FicheroPosicion, CodificarCadena(posicion.Id));
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Returns null if the file is missing or unreadable, or if its content is not valid
		/// Base64.
		/// </summary>
		public String RecuperarPosicion()
		{
			try
			{
				return DescodificarCadena(File.ReadAllText(m_CarpetaMarcas + @"\" + m_FicheroPosicion));
			}
			catch(Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Codifica la cadena pasada como argumento a una cadena aceptada por Windows CE como válida
		/// </summary>
		private String CodificarCadena(String src)
		{
			// For example, "abc" becomes "YWJj"; DescodificarCadena reverses this exactly.
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(src));
		}

		/// <summary>
		/// Decodifica la cadena pasada como argumento a una cadena válida
		/// </summary>
		private String DescodificarCadena(String src)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(src));
		}

		/// <summary>
		/// Obtiene y establece el nombre de la carpetade marcas
		/// </summary>
		public string CarpetaMarcas
		{
			get { return m_CarpetaMarcas; }
			set { m_CarpetaMarcas = value; }
		}
	}

	/// <summary>
	/// Representa la familia de nodos de Navegación. Comprende Página, Sección, Tabla Frontal, Frontera...
	/// </summary>
	public abstract class NodoNavegacion : NodoDaisy
	{
		public string m_Clase;
		public Enlace m_Destino;
		public string m_Texto;
		protected bool m_EnEsteVolumen;		// Este nodo esta o no situado en el volumen actual
		private NodoContenido m_Contenido;



		public NodoNavegacion(){}

		/* Get/Set Methods  ************************************************/


		public abstract NodoPagina Pagina
		{	get;
			set;		}
		public abstract NodoSeccion Seccion
		{	get;
			set;		}

		public NodoContenido Contenido
		{	get{ return m_Contenido;		}
			// Also sets the content's back-reference to this node, so the two stay linked in both
			// directions; assigning null clears only this side.
			set
			{
				m_Contenido = value;
				if( m_Contenido != null )
					m_Contenido.Navegacion = this;
			}
		}

		public Enlace Src
		{	get			{ return m_Destino;		 }
			set			{ m_Destino = value;	}
		}

		public string Clase
		{	get			{ return m_Clase;		}
			set			{ m_Clase = value;		}
		}

		public string Texto
		{	get			{ return m_Texto;		}
			set			{ m_Texto = value;		}
		}

		public bool EnEsteVolumen
		{
			get			{ return m_EnEsteVolumen;		}
			set			{ m_EnEsteVolumen = value;		}
		}
	}


	/// <summary>
	/// Summary description for EnvioLibroZip.
	/// </summary>
	class EnvioLibroZip : Comunicaciones.Envio
	{
		/// <summary>
		/// m_TamCarpeta is the file length in bytes; the percentages are ints from 0 to 100.
		/// </summary>
		float m_TamCarpeta, m_TamEnviado;
		int m_PorcientoActual, m_PorcientoNotificado;
		
		private FileInfo				m_Src;
		private SocketMDO				m_SocketOutput;
		private TramaOutputMDO			m_TramaOutput = new TramaOutputMDO();
		private TramaInputMDO 			m_TramaInput;



		public EnvioLibroZip(FileInfo src)
		{
			m_Src = src;
			if (m_Src != null)
				m_TamCarpeta = m_Src.Length;
		}



		/// <summary>
		/// The reader is always closed in finally, but the exit-file frame is sent only if no
		/// exception came out of the loop; the return value is always 0.
		/// </summary>
		private int EnviarFichero(FileInfo unFichero)
		{
			BinaryReader rdLectorFichero;
			
			//*************************
			// Preparamos el fichero
			//*************************
			// Se envía el nombre, y ya se prepara para empezar a recibir los datos del fichero				
			m_TramaOutput.PrepararCrearFichero(unFichero.Name);
			m_SocketOutput.EnviarTrama(m_TramaOutput);

			// Preparamos los datos de cada fichero y los enviamos. Los ficheros se agrupan en trozos para que no
			// tengan que colocarse enterios en memoria
			rdLectorFichero = new BinaryReader(File.Open(unFichero.FullName, FileMode.Open, FileAccess.Read));
			
			//*********************************************
			// Enviamos el fichero por trozos
			//*********************************************
			try
			{
				// A chunk is read before the cancel flag is checked, so after cancelling one more
				// chunk may be read but is not sent.
				while(m_TramaOutput.PrepaparTrozoDefichero(rdLectorFichero) && !m_EnvioCancelado)
				{
					m_SocketOutput.EnviarTrama(m_TramaOutput);

					// Sólo notificamos de los trozos enviados
					m_TamEnviado += m_TramaOutput.DataLength;
					// For a 10,000,000 byte file, after 250,000 bytes this gives 2, which differs
					// from the starting 1, so a percentage frame is sent and the socket notified.
					m_PorcientoActual = (int)((m_TamEnviado/m_TamCarpeta)*100);
					if (m_PorcientoActual != m_PorcientoNotificado)
					{
						m_TramaOutput.PrepararPorcientoCompletado(m_PorcientoActual);
						m_SocketOutput.EnviarTrama(m_TramaOutput);
						m_PorcientoNotificado = m_PorcientoActual;
						m_SocketOutput.NotificarPorcentaje();
					}
				}
			}
			//*********************************************
			// Liberamos los recursos y se cierra el fichero
			//*********************************************
			finally
			{
				rdLectorFichero.Close();
			}
			// Sent even after a cancel, so the receiver closes the file before the cancel frame
			// from ProcesarEnvio.
			m_TramaOutput.PrepaparSalirDeFichero();
			m_SocketOutput.EnviarTrama(m_TramaOutput);

			return 0;
		}


		public FileInfo Source
		{
			set
			{
				m_Src = value;
				if (m_Src != null)
					m_TamCarpeta = m_Src.Length;
			}
		}


		public override string Titulo
		{
			get	{ return m_Src.Name;}
		}

		/// <summary>
		/// Truncates the float byte count to an int.
		/// </summary>
		public override int Length
		{
			get{ return (int)m_TamCarpeta; }
		}

		/// <summary>
		/// Atiende y comprueba la petición del servidor
		/// </summary>
		/// <param name="comunicaciones">Socket por el que se lleva a cabo el envío del libro</param>
		/// <returns>0 si no se puede efectuar el envío, o 1 si todo es correcto</returns>
		public override int PrepararEnvio(SocketMDO comunicaciones)
		{
			m_SocketOutput = comunicaciones;
			bool hayEspacio = true;
			if (hayEspacio)
			{
				//**************************************************************
				// Se le envía el espacio aproximado que va a ocupar en el dispositivo
				//**************************************************************
				m_TramaOutput.PrepararPreguntaEspacioDisponible((int)(m_TamCarpeta*2.6));
				// The space asked for is 2.6 times the file length, e.g. 100,000 bytes asks for
				// 260,000.
				hayEspacio = m_SocketOutput.EnviarTramaYEsperar(m_TramaOutput, out m_TramaInput);
				// No answer, or an explicit RESP_NOHAYESPACIO reply, stops the send. Any other reply
				// code lets it go ahead and returns 1.
				if (hayEspacio && m_TramaInput.CodigoRespuesta == TramaMDO.TRespuesra.RESP_NOHAYESPACIO)
				{
					System.Windows.Forms.MessageBox.Show("No hay espacio suficiente para copiar el libro.", "Atención",  System.Windows.Forms.MessageBoxButtons.OK);

					return 0;
				}
			}

			return hayEspacio ? 1 : 0;
		}


		/// <summary>
		/// Envía el libro
		/// </summary>
		/// <param name="comunicaciones"></param>
		/// <returns></returns>
		public override int ProcesarEnvio(SocketMDO comunicaciones)
		{
			m_TamEnviado = 0;
			// Counters are reset on each send; starting the notified value at 1 means the first
			// percentage frame goes out once the computed value differs from 1.
			m_PorcientoNotificado = 1;
			m_SocketOutput = comunicaciones;

			//********************
			// Envío del fichero
			//********************
			// Se le envía el título del libro
			m_TramaOutput.PrepararTituloDelLibro(m_Src.Name);
			m_SocketOutput.EnviarTrama(m_TramaOutput);

			EnviarFichero(m_Src);
			
			//********************
			// Fin del envío
			//********************
			if (m_EnvioCancelado)
			{
				// Se avisa que se ha cancelado segun lo pedido por el usuario. 
				m_TramaOutput.PrepaparCancelar();
				// Returns -1 for a cancelled send and 0 for a completed one.
				m_SocketOutput.EnviarTrama(m_TramaOutput);
				return -1;
			}
			else
			{
				m_TramaOutput.PrepararEnvioCompletado();
				m_SocketOutput.EnviarTrama(m_TramaOutput);
				return 0;
			}
		}

		/// <summary>
		/// Calcula y devuelve el porciento de envío (o recepción) del libro
		/// </summary>
		public override int Completado
		{
			// Reports the last percentage notified, not the live one, so it moves in whole-percent
			// steps.
			get {  return m_PorcientoNotificado; }
		}
	}

	/// <summary>
	/// Representa una página
	/// </summary>
	public class NodoPagina : NodoNavegacion
	{
		NodoSeccion m_NodoInicio;


		/// <summary>
		/// A page is its own Pagina; the setter ignores any value.
		/// </summary>
		public override NodoPagina Pagina
		{
			get { return this; }
			set  { }
		}

		public override NodoSeccion Seccion
		{
			get{ return m_NodoInicio;		}
			set{ m_NodoInicio = value;		}
		}
	}




	/// <summary>
	/// Representa una sección
	/// </summary>
	public class NodoSeccion : NodoNavegacion
	{
		public int			m_Nivel;
		private NodoPagina m_PaginaDeInicio;


		public int Nivel
		{
			get			{ return m_Nivel;		}
			set			{ m_Nivel = value;		}
		}

		public override NodoPagina Pagina
		{
			get			{ return m_PaginaDeInicio;		}
			set			{ m_PaginaDeInicio = value;		}
		}

		public override NodoSeccion Seccion
		{
			// A section is its own Seccion; the setter ignores any value, while Pagina stores the
			// page the section starts on.
			get{ return this;		}
			set{ }
		}
	}
}

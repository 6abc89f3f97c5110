/*
 * Finds the dots of a calibration grid in an 8-bit grayscale bitmap and turns them into
 * lens-correction info. DotRectifyArithm.getSmallPoints supplies dot centres in bitmap pixels, and
 * the user then deletes, adds or restores points with the mouse. After every edit rearrangePoints
 * puts the points in reading order and records where each row ends. createRectifyInfo writes the
 * rows as "x,y;x,y|..." and passes them to DotRectifyArithm.countRectifyMatrix for a per-pixel
 * mapping, and correctFromMtxGray8 uses that mapping to draw a corrected preview. The result is
 * kept in m_strRectiryString, which RectifyString exposes; when it is set before the form is
 * shown, frmRectiry_Shown parses it and OK is allowed without regenerating.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace Rectify
{
	/// <summary>
	/// 网格检测窗口
	/// </summary>
	internal partial class frmRectify : System.Windows.Forms.Form
	{
		/// <summary>
		/// Mouse modes for the picture box; each toggle handler clears the other flag, so at most
		/// one of these two is on.
		/// </summary>
		bool m_bRemovePoints = false;
		bool m_bAddPoints = false;

		/// <summary>
		/// Grid points in bitmap pixel coordinates, kept in the order rearrangePoints gives them;
		/// painting and mouse handling convert to display coordinates by the bitmap-to-view size
		/// ratio.
		/// </summary>
		System.Drawing.PointF[] m_acPoints = new System.Drawing.PointF[0];
		/// <summary>
		/// Holds the last point of every row except the final one; createRectifyInfo finds row ends
		/// by value with Contains.
		/// </summary>
		ArrayList m_lstLineInfo = new ArrayList();

		/// <summary>
		/// Corners of the deletion rectangle in picture-box client coordinates, set on MouseDown
		/// and MouseMove.
		/// </summary>
		System.Drawing.Point m_pcClick;
		System.Drawing.Point m_pcCur;
		bool m_bRemoving = false;

		/// <summary>
		/// Only the points from the most recent removePoints call; each removal replaces this
		/// array, so undo restores only that batch.
		/// </summary>
		System.Drawing.PointF[] m_acRemoved = new System.Drawing.PointF[0];

		System.Drawing.Bitmap m_pcBmp;

		string m_strRectiryString = "";

		/// <summary>
		/// Set by a successful generation or by loading existing info in Shown; btnNext_Click
		/// refuses to close with OK until it is true.
		/// </summary>
		bool m_bCreatedOK = false;

		/// <summary>
		/// Ends of the light-green segment drawn by pbView_Paint. createRectifyInfo moves them to
		/// each row boundary it passes, so after a row-count failure they mark the boundary where
		/// the mismatch was found, and they are zeroed once the counts pass.
		/// </summary>
		System.Drawing.PointF m_pcHead;
		System.Drawing.PointF m_pcTail;

		/// <summary>
		/// Offsets in bitmap pixels, passed to countRectifyMatrix and written into the info string
		/// as CenOff.
		/// </summary>
		float m_fOffX = 0;//镜头中心与图像中心的偏移
		float m_fOffY = 0;//镜头中心与图像中心的偏移

		bool m_bSetCenter = false;//定义镜头中心与图像中心的偏移


		public frmRectify(System.Drawing.Bitmap pcBmp)
		{
			InitializeComponent();

			cmbScale.SelectedIndex = 0;

			// The form works on its own clone, and Dispose in FormClosing touches only that copy.
			// The palette getter returns a copy, so it must be assigned back below to take
			// effect.
			m_pcBmp = (Bitmap)pcBmp.Clone();
			
			//转为灰度图
			ColorPalette pl = m_pcBmp.Palette;
			// Maps palette index i to gray level i, so the 8-bit pixel values show as a gray ramp.
			for (int i = 0;i < pl.Entries.Length;i ++)
			{
				pl.Entries[i] = Color.FromArgb(i,i,i);
			}
			m_pcBmp.Palette = pl;

			// The view gets its own clone, so replacing or disposing pbView.Image never touches
			// m_pcBmp.
			pbView.Image = (Bitmap)m_pcBmp.Clone();
			if (pbView.Image != null)
			{
				// SelectedIndex was set to 0 above, so the constructor always takes the stretch
				// branch and the picture box fills the panel.
				if (cmbScale.SelectedIndex == 0)
				{
					pbView.SizeMode = PictureBoxSizeMode.StretchImage;
					pbView.Width = pnlView.Width;
					pbView.Height = pnlView.Height;
					pbView.Anchor = AnchorStyles.Left | AnchorStyles.Top  | AnchorStyles.Right | AnchorStyles.Bottom;
				}
				else
				{
					pbView.SizeMode = PictureBoxSizeMode.Normal;
					pbView.Width = pbView.Image.Width;
					pbView.Height = pbView.Image.Height;
					pbView.Anchor = AnchorStyles.Top | AnchorStyles.Left;
				}
				pbView.Invalidate();
			}
        }

        /// <summary>
        /// Returns the text between the (nTagPos+1)-th head tag and the tail tag after it, or "" if
        /// either is missing. For example, in "&lt;a&gt;1&lt;/a&gt;&lt;a&gt;2&lt;/a&gt;" with
        /// nTagPos 1 the first pair is at 0 and 4, and the loop moves to 8 and 12, giving "2".
        /// </summary>
        string getBody(string str,string strHeadTag,string strTailTag,int nTagPos = 0)
		{
			string strContent = "";

			int nHead = 0;
			int nTail = 0;
			int i;

			//找head
			nHead = str.IndexOf( strHeadTag,nHead );
			if ( nHead < 0 )
			{
				return strContent;
			}

			//找tail
			nTail = str.IndexOf( strTailTag,nHead );
			if ( nTail < 0 )
			{
				return strContent;
			}

			//若要求跳过若干次，则继续查找
			for ( i=0;i < nTagPos;i ++ )
			{
				nHead = str.IndexOf( strHeadTag,nTail );
				if ( nHead < 0 )
				{
					return strContent;
				}
				nTail = str.IndexOf( strTailTag,nHead );
				if ( nTail < 0 )
				{
					return strContent;
				}
			}

			if ( nHead < nTail && nHead >= 0 && nTail < str.Length )
			{
				strContent = str.Substring( nHead + strHeadTag.Length,nTail - nHead - strHeadTag.Length );
			}

			return strContent;
		}

		/// <summary>
		/// Shows the unprocessed bitmap again. The old display image belongs to the form, so it is
		/// disposed before it is replaced.
		/// </summary>
		private void btnInitPic_Click(object sender, System.EventArgs e)
		{
			if (pbView.Image != null)
			{
                pbView.Image.Dispose();
			}
			pbView.Image = (Bitmap)m_pcBmp.Clone();
			btnSetCenter.Enabled = false;
		}

		/// <summary>
		/// 从当前方盒中删除网格点
		/// </summary>
		public void removePoints()
		{

			int nLeft = m_pcClick.X;
			int nTop = m_pcClick.Y;
			if (nLeft > m_pcCur.X)
				nLeft = m_pcCur.X;
			if (nTop > m_pcCur.Y)
				nTop = m_pcCur.Y;

			int nWidth = Math.Abs(m_pcCur.X - m_pcClick.X);
			int nHeight = Math.Abs(m_pcCur.Y - m_pcClick.Y);

			ArrayList lstKept = new ArrayList();
			ArrayList lstRemoved = new ArrayList();

			if (m_acPoints.Length != 0)
			{
				//根据原始图片与显示图片的比例，调整删除块的大小
				//由于删除块为正方形，故只调整其大小，不调整其长宽比
				float fRateWidth = (float)m_pcBmp.Width / (float)pbView.Width;
				float fRateHeight = (float)m_pcBmp.Height / (float)pbView.Height;

				// A click with almost no drag (3 px or less each way) becomes a 7x7 box around the
				// click point, so a single point can be removed by clicking on it.
				if (nWidth <= 3 && nHeight <= 3)
				{
					nLeft -= 3;
					nTop -= 3;
					nWidth = 7;
					nHeight = 7;
				}

				for (int i = 0; i < m_acPoints.Length; i++)
				{
					float fX = m_acPoints[i].X / fRateWidth;
					float fY = m_acPoints[i].Y / fRateHeight;
					if (fX > nLeft && fY > nTop && fX < nLeft + nWidth && fY < nTop + nHeight)
					{
						//在删除块范围内，放入删除序列
						lstRemoved.Add(m_acPoints[i]);
					}
					else
					{
						//在删除块范围外，放入点列表
						lstKept.Add(m_acPoints[i]);
					}
				}
			}

			m_acPoints = new PointF[lstKept.Count];
			for (int i = 0; i < m_acPoints.Length; i++)
			{
				m_acPoints[i] = (PointF)lstKept[i];
			}

			m_acRemoved = new PointF[lstRemoved.Count];
			for (int i = 0; i < m_acRemoved.Length; i++)
			{
				m_acRemoved[i] = (PointF)lstRemoved[i];
			}

			rearrangePoints();
		}

		/// <summary>
		/// Replaces all points with a fresh detection result. The text boxes give dot width and
		/// contrast threshold; if a box does not parse, its default from the assignments above
		/// stays.
		/// </summary>
		private void btnDetectGrid_Click(object sender, System.EventArgs e)
		{
			edtOutMsg.Text = "";
			if (m_pcBmp == null)
				return;

			int nPointWidth = 3;
			int nThresh = 20;
			try
			{
				nPointWidth = Convert.ToInt32(edtPointWidth.Text);
				nThresh = Convert.ToInt32(edtThresh.Text);
			}
			catch (Exception ex)
			{
			}

			m_acPoints = DotRectifyArithm.getSmallPoints(m_pcBmp, nPointWidth, nThresh);
			
			rearrangePoints();
			
			pbView.Invalidate();
		}

		/// <summary>
		/// Toggles delete mode; the highlight colour shows the active mode, and entering it turns
		/// add mode off.
		/// </summary>
		private void btnDelPoints_Click(object sender, System.EventArgs e)
		{
			edtOutMsg.Text = "";
			m_bRemovePoints = !m_bRemovePoints;
			if (m_bRemovePoints)
			{
				//进入删除点状态
				btnDelPoints.BackColor = SystemColors.Highlight;

				//关闭添加点
				m_bAddPoints = false;
				btnAddPoints.BackColor = Color.Brown;

			}
			else
			{
				btnDelPoints.BackColor = Color.Brown;
			}
		}

		/// <summary>
		/// Toggles add mode; entering it turns delete mode off.
		/// </summary>
		private void btnAddPoints_Click(object sender, System.EventArgs e)
		{
			edtOutMsg.Text = "";
			m_bAddPoints = !m_bAddPoints;
			if (m_bAddPoints)
			{
				//进入增加点状态
				btnAddPoints.BackColor = SystemColors.Highlight;

				//关闭删除点
				m_bRemovePoints = false;
				btnDelPoints.BackColor = Color.Brown;

			}
			else
			{
				btnAddPoints.BackColor = Color.Brown;
			}
		}

		//将m_acPoints中的点，按一定方式重新排序并分行
		private void rearrangePoints()
		{

			m_lstLineInfo.Clear();


			ArrayList ptList1 = new ArrayList();
			ArrayList ptList2 = new ArrayList();


			for (int i = 0; i < m_acPoints.Length; i++)
			{
				PointF pt = new PointF(m_acPoints[i].X, m_acPoints[i].Y);
				ptList1.Add(pt);
			}

			PointF prev = new PointF(0, 0);
			while (ptList1.Count > 0)
			{

				PointF nearest = prev;
				int nNearest1 = -1;
				int nNearest2 = -1;
				float fMinDis1 = float.MaxValue;
				float fMinDis2 = float.MaxValue;

				// Keeps the two smallest Manhattan distances from prev, along with their indices.
				for (int iNear = 0; iNear < ptList1.Count; iNear++)
				{
					PointF t = (PointF)ptList1[iNear];
					float dx = t.X - prev.X;
					float dy = t.Y - prev.Y;

					float fDis = Math.Abs(dx) + Math.Abs(dy);

					if (fDis < fMinDis1)
					{
						fMinDis2 = fMinDis1;
						fMinDis1 = fDis;

						nNearest2 = nNearest1;
						nNearest1 = iNear;
						
					}
					else if (fDis < fMinDis2)
					{
						fMinDis2 = fDis;
						nNearest2 = iNear;

					}

				}

				if (nNearest2 < 0)
				{
					//距离最近的点仍未找到，那么放弃计算，即直接选出离前点最近的点
					nearest = (PointF)ptList1[nNearest1];
				}
				else
				{
					PointF t1 = (PointF)ptList1[nNearest1]; 
					PointF t2 = (PointF)ptList1[nNearest2];

					//如果两个点夹角较大，说明有偏差，那么选择能与前一点接近水平连线的点
					if (Math.Abs(Angle(t1.X - prev.X, t1.Y - prev.Y, t2.X - prev.X, t2.Y - prev.Y)) > 45)
					{
						if (nearest.X > float.Epsilon || nearest.Y > float.Epsilon)
						{

							if (Math.Abs(prev.Y - t1.Y) < Math.Abs(prev.Y - t2.Y))
							{
								//t1离prev的角度小，被选中
								nearest = (PointF)ptList1[nNearest1];
							}
							else
							{
								//t2离prev的角度小，被选中
								nearest = (PointF)ptList1[nNearest2];
							}
						}
						else
						{
							nearest = (PointF)ptList1[nNearest1];
						}
					}
					else
					{
						//两个点夹角较小，那么选择距离最近的点
						nearest = (PointF)ptList1[nNearest1];
					}
				}


				//如果前一点不是原点，且下一点跳到横坐标更小的位置或者跳跃太高了，那就是开始了新的一行
				if (Math.Abs(prev.X) > 0.001 || Math.Abs(prev.Y) > 0.001)
				{
					if (Math.Abs(nearest.Y - prev.Y) > Math.Abs(nearest.X - prev.X) || nearest.X < prev.X)
					{
						//将该点记入行分隔记录中，该点将与后续的点被一同记录进一行
						m_lstLineInfo.Add(prev);
						
						prev = new PointF(0, 0);
						continue;
					}
				}

				// Remove deletes the first equal PointF by value, so duplicate points are moved
				// one at a time and none are lost.
				prev = nearest;

				//搬迁点
				ptList1.Remove(prev);
				ptList2.Add(prev);

			}

			//将点列表重新排序
			for (int i = 0; i < m_acPoints.Length; i++)
			{
				if (i < ptList2.Count)
				{
					PointF pt = (PointF)ptList2[i];
					m_acPoints[i].X = pt.X;
					m_acPoints[i].Y = pt.Y;
				}

			}


		}

		//求两个向量的夹角（方向角）
		private float Angle(float x1, float y1, float x2, float y2)
		{
			float fDot = x1 * x2 + y1 * y2;
			float fLen1 = (float)Math.Sqrt(x1 * x1 + y1 * y1);
			float fLen2 = (float)Math.Sqrt(x2 * x2 + y2 * y2);

			if (Math.Abs(fLen1) < 0.001 || Math.Abs(fLen2) < 0.001)
			{
				return 0;
			}

			float fCos = fDot / (fLen1 * fLen2);
			if (fCos > 1.0)
			{
				fCos = 1;
			}
			if (fCos < -1.0)
			{
				fCos = -1;
			}
			return (float)Math.Acos(fCos) * 180 / 3.1415925f;
		}



		/// <summary>
		/// Puts the last removed batch back; order in the merged array does not matter because
		/// rearrangePoints re-sorts it. The removed list is then emptied, so a second undo does
		/// nothing.
		/// </summary>
		private void btnUndo_Click(object sender, System.EventArgs e)
		{
			edtOutMsg.Text = "";
			//将删除序列中的点放回点列表中
			if (m_acRemoved.Length != 0)
			{

				PointF[] acPoints = new PointF[m_acPoints.Length + m_acRemoved.Length];
				int nCount = 0;
				for (int i = 0; i < m_acRemoved.Length; i++)
				{
					acPoints[nCount++] = m_acRemoved[i];
				}
				for (int i = 0; i < m_acPoints.Length; i++)
				{
					acPoints[nCount++] = m_acPoints[i];
				}
				m_acPoints = acPoints;
				m_acRemoved = new PointF[0];

				rearrangePoints();

				pbView.Invalidate();
			}
		}

		/// <summary>
		/// 纠正后的图像的宽度
		/// </summary>
		public int RectifyWidth
		{
			set;get;
		}

		/// <summary>
		/// 纠正后的图像的高度
		/// </summary>
		public int RectifyHeight
		{
			set;get;
		}

		/// <summary>
		/// 纠正映射矩阵信息
		/// </summary>
		public string RectifyString
		{
			set
			{
				m_strRectiryString = value;
			}
			get
			{
				return m_strRectiryString;
			}
		}

        // 根据当前点列表中的点信息生成纠正信息
        bool createRectifyInfo()
		{
			// Serializes the ordered points with one decimal in invariant culture. ';' separates
			// points within a row and '|' separates rows, with a row ending where a point is found
			// in m_lstLineInfo. Every row must have as many points as the first; for example, 3
			// rows of 4 points give three '|'-separated groups of four "x,y" pairs.
			string str = "";
			int nCount = -1;
			int nCountPerRow = 0;
			bool bEndofLine = false;
			int nGridSize;
			IntPtr ptrMtx = IntPtr.Zero;
			int i;

			PointF prevPt = new PointF(0,0);//记录上一次找到的点
			//遍历m_acPoints
			for (i = 0; i < m_acPoints.Length; i++)
			{
				if (bEndofLine)
				{
					m_pcTail = prevPt;
					m_pcHead = m_acPoints[i];

					if (nCount < 0)
					{
						nCount = nCountPerRow;
					}
					else if (nCount != nCountPerRow)
					{
						//发现某一行点的数量和其他行不同
						edtOutMsg.Text = "不是完整的网格，每行的点数量必须相同(请在绿色线段上下查找异常点,然后删除异常点后再试)";
						return false;
					}
					
					str += "|";
					nCountPerRow = 0;
					bEndofLine = false;
				}
				else
				{
					if (str.Length > 0)
					{
						str += ";";
					}
				}
				nCountPerRow++;

				str += string.Format(CultureInfo.InvariantCulture, "{0:F1},{1:F1}", m_acPoints[i].X, m_acPoints[i].Y);

				prevPt = m_acPoints[i];

				if (m_lstLineInfo.Contains(m_acPoints[i]))
				{
					bEndofLine = true;
				}
			}
			// Checks the final row, which has no entry in m_lstLineInfo. With no row break at all,
			// nCount is still -1, so a single row or an empty point list fails here too.
			if (nCount != nCountPerRow)
			{
				edtOutMsg.Text = "不是完整的网格，每行的点数量必须相同(请在绿色线段上下查找异常点,然后删除异常点后再试)";
				return false;
			}
			if (str.Split('|').Length < 2)
			{
				edtOutMsg.Text = "不是完整的网格，行数必须大于等于2";
				return false;
			}
			// Grid size comes from the text box; 0 or unparsable text passes 0. countRectifyMatrix
			// takes it by ref, and the value it returns is shown in the box and stored in the info
			// string.
			nGridSize = 0;
			try
			{
				nGridSize = Convert.ToInt32(edtGridSize.Text);
			}
			catch (Exception ex)
			{

			}

			//转移点值，以实现保存正确方向
			m_pcHead.X = 0;
			m_pcHead.Y = 0;
			m_pcTail.X = 0;
			m_pcTail.Y = 0;

			//生成纠正矩阵
			//计算点集矩阵
            IntPtr allocPtr = ptrMtx = Marshal.AllocHGlobal(m_pcBmp.Width * m_pcBmp.Height * 2 * 4);
			bool bMtxOK = DotRectifyArithm.countRectifyMatrix(str, ptrMtx, m_pcBmp.Width, m_pcBmp.Height,ref nGridSize,m_fOffX,m_fOffY);
			if (bMtxOK)
			{
				edtOutMsg.Text = "纠正信息生成成功.";
				edtGridSize.Text = nGridSize.ToString();


				// Preview target with the same size and gray palette as the working bitmap.
				Bitmap bmp = new Bitmap(m_pcBmp.Width, m_pcBmp.Height, PixelFormat.Format8bppIndexed);
				ColorPalette pl = bmp.Palette;
				for (i = 0; i < pl.Entries.Length; i++)
				{
					pl.Entries[i] = Color.FromArgb(i, i, i);
				}
				bmp.Palette = pl;

               
                BitmapData bData = m_pcBmp.LockBits(new Rectangle(0, 0, m_pcBmp.Width, m_pcBmp.Height), ImageLockMode.ReadWrite, m_pcBmp.PixelFormat);
				BitmapData bDst = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);

                // The correction call is given only width and height, so it is used only when rows
                // have no padding. GDI+ pads strides to 4 bytes, so an 8-bit image needs a width
                // that is a multiple of 4; a width of 642 gives a stride of 644.
                if (bData.Stride == bData.Width)
                {
                    //纠正
                    DotRectifyArithm.correctFromMtxGray8(bData.Scan0, bDst.Scan0, ptrMtx, m_pcBmp.Width, m_pcBmp.Height,false);                    
                }
                else
                {
                    MessageBox.Show("8位灰度图像必须4字节对齐");
                }
				
				m_pcBmp.UnlockBits(bData);
				bmp.UnlockBits(bDst);


                if (pbView.Image != null)
                    pbView.Image.Dispose();
				pbView.Image = bmp;
                
			}
            Marshal.FreeHGlobal(allocPtr);
            if (!bMtxOK)
            {
                edtOutMsg.Text = "纠正矩阵计算失败.";
                return false;
            }
            // Grid size and centre offset are prefixed to the point rows; btnTest_Click and
            // btnNext_Click depend on these tags.
            m_strRectiryString = string.Format("<GridSize>{0}</GridSize>", nGridSize) + 
				string.Format(CultureInfo.InvariantCulture, "<CenOff>{0},{1}</CenOff>",m_fOffX , m_fOffY) +
				str;

            m_bCreatedOK = true;
			btnTest.Enabled = true;

			return true;
		}


		/// <summary>
		/// Recomputes the correction from the stored info string rather than from m_acPoints. The
		/// tags are stripped to leave only the point rows, and the grid size comes from the text
		/// box, so a different size can be tried without regenerating.
		/// </summary>
		private void btnTest_Click(object sender, System.EventArgs e)
		{
			string str = m_strRectiryString;

			getAndRemoveBody(ref str,"<GridSize>","</GridSize>");
			getAndRemoveBody(ref str,"<CenOff>","</CenOff>");

			int nGridSize;
			nGridSize = 0;
			try
			{
				nGridSize = int.Parse(edtGridSize.Text);
			}
			catch (Exception ex)
			{

			}

			IntPtr ptrMtx = IntPtr.Zero;
            IntPtr allocPtr = IntPtr.Zero;

            //生成纠正矩阵
            //计算点集矩阵
            allocPtr = ptrMtx = Marshal.AllocHGlobal(m_pcBmp.Width * m_pcBmp.Height * 2 * 4);
            if (DotRectifyArithm.countRectifyMatrix(str, ptrMtx, m_pcBmp.Width, m_pcBmp.Height, ref nGridSize, m_fOffX, m_fOffY))
            {
				edtGridSize.Text = nGridSize.ToString();

				Bitmap bmp = new Bitmap(m_pcBmp.Width, m_pcBmp.Height, PixelFormat.Format8bppIndexed);
				ColorPalette pl = bmp.Palette;
				for (int i = 0; i < pl.Entries.Length; i++)
				{
					pl.Entries[i] = Color.FromArgb(i, i, i);
				}
				bmp.Palette = pl;

				BitmapData bData = m_pcBmp.LockBits(new Rectangle(0, 0, m_pcBmp.Width, m_pcBmp.Height), ImageLockMode.ReadWrite, m_pcBmp.PixelFormat);
				BitmapData bDst = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
				if (bData.Stride == bData.Width)
				{
					//纠正
					DotRectifyArithm.correctFromMtxGray8(bData.Scan0, bDst.Scan0, ptrMtx, m_pcBmp.Width, m_pcBmp.Height,false);
				}
				else
				{
					MessageBox.Show("8位灰度图像必须4字节对齐");
				}
				
				m_pcBmp.UnlockBits(bData);
				bmp.UnlockBits(bDst);

				if (pbView.Image != null)
                    pbView.Image.Dispose();
				pbView.Image = bmp;

			}
            Marshal.FreeHGlobal(allocPtr);


        }

		//从str中获取strHeadTag和strTailTag之间的内容，并将这部分内容移除
		private string getAndRemoveBody(ref string str,string strHeadTag,string strTailTag)
		{
			string strContent = "";

			int nHead = str.IndexOf(strHeadTag);
			int nTail = str.IndexOf(strTailTag);
			if (nHead < nTail && nHead >= 0 && nTail < str.Length)
			{
				strContent = str.Substring( nHead + strHeadTag.Length,nTail - nHead - strHeadTag.Length );
				str = str.Remove( nHead,nTail - nHead + strTailTag.Length );
			}
			return strContent;
		}

		/// <summary>
		/// Enables centre adjustment even when generation fails; the repaint shows the green
		/// boundary segment.
		/// </summary>
		private void btnSaveRectifyInfo_Click(object sender, System.EventArgs e)
		{
			edtOutMsg.Text = "";
			createRectifyInfo();

			btnSetCenter.Enabled = true;

			pbView.Invalidate();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// A positive grid size typed after generation overwrites the stored GridSize; text that
		/// does not parse, or a value of 0 or less, leaves the stored value alone.
		/// </summary>
		private void btnNext_Click(object sender, System.EventArgs e)
		{
			edtOutMsg.Text = "";
			if (!m_bCreatedOK)
			{
				edtOutMsg.Text = "纠正信息尚未生成.";
				return;
			}
			try
			{
				if (int.Parse(edtGridSize.Text) > 0)
				{
					replaceBody(ref m_strRectiryString,"<GridSize>","</GridSize>",edtGridSize.Text,0);
				}
			}
			catch (Exception ex)
			{
			}

			DialogResult = DialogResult.OK;
			Close();
		}

		//将从str中获取的strHeadTag和strTailTag之间的内容，替换为strDst
		private void replaceBody(ref string str,string strHeadTag,string strTailTag,string strDst,int nTagPos = 0)
		{
			int nHead = 0;
			int nTail = 0;
			int i;

			//找head
			nHead = str.IndexOf( strHeadTag,nHead );
			if ( nHead < 0 )
			{
				return;
			}

			//找tail
			nTail = str.IndexOf( strTailTag,nHead );
			if ( nTail < 0 )
			{
				return;
			}

			//若要求跳过若干次，则继续查找
			for ( i=0;i < nTagPos;i ++ )
			{
				nHead = str.IndexOf( strHeadTag,nTail );
				if ( nHead < 0 )
				{
					return;
				}
				nTail = str.IndexOf( strTailTag,nHead );
				if ( nTail < 0 )
				{
					return;
				}
			}

			if ( nHead < nTail && nHead >= 0 && nTail < str.Length )
			{
				str = str.Remove( nHead + strHeadTag.Length,nTail - nHead - strHeadTag.Length );
				str = str.Insert( nHead + strHeadTag.Length,strDst );
			}
		}

		/// <summary>
		/// Does one thing per active mode: starting a deletion drag, adding a point, or taking the
		/// new lens centre.
		/// </summary>
		private void pbView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (m_bRemovePoints)
			{
				m_pcClick.X = e.X;
				m_pcClick.Y = e.Y;
				m_pcCur.X = e.X;
				m_pcCur.Y = e.Y;

				m_bRemoving = true;
			}
			if (m_bAddPoints)
			{
				//处理增加点操作
				PointF[] acPoints = new PointF[m_acPoints.Length + 1];
				for (int i = 0; i < m_acPoints.Length; i++)
				{
					acPoints[i] = m_acPoints[i];
				}

				//将显示面上的点转换为实际图像上的点
				float fRateWidth = (float)m_pcBmp.Width / (float)pbView.Width;
				float fRateHeight = (float)m_pcBmp.Height / (float)pbView.Height;
				float fX = e.X * fRateWidth;
				float fY = e.Y * fRateHeight;

				acPoints[m_acPoints.Length] = new PointF(fX, fY);
				m_acPoints = acPoints;

				rearrangePoints();
				pbView.Invalidate();
			}
			// Offsets are measured from the view centre, where the green cross is drawn. In zoom
			// mode they are scaled to image pixels: with a view 736 wide, an image 1472 wide and a
			// click at x=468, (468-368)/736*1472 gives 200. Generation then runs again with the
			// new offsets.
			if (m_bSetCenter && pbView.Image !=null)
			{
				//将在显示面上移动的客户鼠标坐标转化为两种缩放模式下纠正平面扭曲的数值，分别将镜头中心 和图像中心进行对齐

				//缩放模式
				if (cmbScale.SelectedIndex == 0)
				{
					//根据显示面比例计算

					m_fOffX = (e.X - pbView.Width / 2.0f) / pbView.Width * pbView.Image.Width;
					m_fOffY = (e.Y - pbView.Height / 2.0f) / pbView.Height * pbView.Image.Height;
				}
				else
				{
					//按照原始比例计算
					m_fOffX = e.X - pbView.Width / 2.0f;
					m_fOffY = e.Y - pbView.Height / 2.0f;
				}

				btnSetCenter.BackColor = Color.Brown;
				m_bSetCenter = false;
				btnSaveRectifyInfo_Click(null, null);
			}
		}

		/// <summary>
		/// Only while a deletion drag is active: moves the free corner and repaints the rubber-band
		/// rectangle.
		/// </summary>
		private void pbView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (m_bRemoving)
			{
				m_pcCur.X = e.X;
				m_pcCur.Y = e.Y;

				pbView.Invalidate();
			}
		}

		/// <summary>
		/// Ends a deletion drag by removing the points inside the rectangle.
		/// </summary>
		private void pbView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (m_bRemovePoints)
			{
				removePoints();
				m_bRemoving = false;
				pbView.Invalidate();
			}
		}

		private void pbView_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (pbView.Image != null)
			{
				//在picturebox中央绘制一个十字型
				float fX = pbView.Width / 2.0f;
				float fY = pbView.Height / 2.0f;
				e.Graphics.DrawLine(Pens.Green, fX - 5, fY, fX + 5, fY);
				e.Graphics.DrawLine(Pens.Green, fX, fY - 5, fX, fY + 5);
			}
			if (m_acPoints.Length != 0)
			{
				// Scales bitmap coordinates to the view. Display images always have m_pcBmp's
				// dimensions, so this ratio matches the one used by the mouse handlers.
				float fRateWidth = (float)pbView.Image.Width / (float)pbView.Width;
				float fRateHeight = (float)pbView.Image.Height / (float)pbView.Height;

				for (int i = 0; i < m_acPoints.Length; i++)
				{
					float fX = m_acPoints[i].X / fRateWidth;
					float fY = m_acPoints[i].Y / fRateHeight;
					e.Graphics.DrawLine(Pens.Red, fX - 3, fY, fX + 3, fY);
					e.Graphics.DrawLine(Pens.Red, fX, fY - 3, fX, fY + 3);

					// The index label shows the order set by rearrangePoints, which makes wrong
					// row breaks visible.
					e.Graphics.DrawString( string.Format("{0}", i), SystemFonts.DefaultFont, Brushes.Green, fX, fY );

				}
				//绘制出方向线
				e.Graphics.DrawLine(Pens.LightGreen, m_pcHead.X / fRateWidth, m_pcHead.Y / fRateHeight, m_pcTail.X / fRateWidth, m_pcTail.Y / fRateHeight);



			}

			if (m_bRemoving)
			{

				int nLeft = m_pcClick.X;
				int nTop = m_pcClick.Y;
				if (nLeft > m_pcCur.X)
					nLeft = m_pcCur.X;
				if (nTop > m_pcCur.Y)
					nTop = m_pcCur.Y;

				e.Graphics.DrawRectangle(Pens.Red, nLeft, nTop, Math.Abs(m_pcCur.X - m_pcClick.X), Math.Abs(m_pcCur.Y - m_pcClick.Y));
			}

			// Draws ruler ticks 50 display pixels apart and labels the gap in image pixels; at a
			// ratio of 2 the label reads "100 Pix".
			if (pbView.Image != null)
			{

				float fRateWidth = (float)pbView.Image.Width / (float)pbView.Width;
				float fRateHeight = (float)pbView.Image.Height / (float)pbView.Height;

				//在左上角绘制两处红线和文本，以表示50个象素
				e.Graphics.DrawLine(Pens.Red, 0, 30, 10, 30);
				e.Graphics.DrawLine(Pens.Red, 0, 80, 10, 80);
				e.Graphics.DrawString(string.Format("{0} Pix", (int)(50 * fRateHeight)), SystemFonts.DefaultFont, Brushes.Red, 5, 40);

				//绘制垂直刻度
				for (int i = 130; i < pbView.Height; i += 50)
				{
					e.Graphics.DrawLine(Pens.Red, 0, i, 10, i);
				}

				//在左上角绘制两处红线和文本，以表示50个象素
				e.Graphics.DrawLine(Pens.Red, 30, 0, 30, 10);
				e.Graphics.DrawLine(Pens.Red, 80, 0, 80, 10);
				e.Graphics.DrawString(string.Format("{0} Pix", (int)(50 * fRateWidth)), SystemFonts.DefaultFont, Brushes.Red, 35, 5);

				//绘制水平刻度
				for (int i = 130; i < pbView.Width; i += 50)
				{
					e.Graphics.DrawLine(Pens.Red, i, 0, i, 10);
				}

			}
		}

		private void btnLoadRectifyInfo_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Zoom stretches the image to the panel, while original size sets the picture box to the
		/// image size and the panel's AutoScroll scrolls it.
		/// </summary>
		private void cmbScale_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (pbView.Image != null)
			{
				if (cmbScale.SelectedIndex == 0)
				{
					pbView.SizeMode = PictureBoxSizeMode.StretchImage;
					pbView.Width = pnlView.Width;
					pbView.Height = pnlView.Height;
					pbView.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
				}
				else
				{
					pbView.SizeMode = PictureBoxSizeMode.Normal;
					pbView.Width = pbView.Image.Width;
					pbView.Height = pbView.Image.Height;
					pbView.Anchor = AnchorStyles.Top | AnchorStyles.Left;
				}
				pbView.Invalidate();
			}
		}

		/// <summary>
		/// Disposes the display image and the working clone; both belong to this form.
		/// </summary>
		private void frmRectiry_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
            pbView.Image.Dispose();
			m_pcBmp.Dispose();
		}

		/// <summary>
		/// Saves whatever the view shows at the moment, either the original or the corrected
		/// preview; any exception text goes to the message box.
		/// </summary>
		private void tsmiSavePic_Click(object sender, System.EventArgs e)
		{
			if (pbView.Image == null)
			{
				edtOutMsg.Text = "无图片可保存.";
				return;
			}
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					((Bitmap)pbView.Image).Save(saveFileDialog.FileName);
				}
				catch (Exception ex)
				{
					edtOutMsg.Text = ex.Message;
				}
			}
		}

		private void frmRectiry_Shown(object sender, System.EventArgs e)
		{
			// The palette loops and the correction call expect 8-bit indexed pixels, so any other
			// format is rejected and the form closes.
			if (m_pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				MessageBox.Show("必须为8位灰度图像.");
				Close();
			}

			//将纠正信息拆分
			if (m_strRectiryString.Length > 0)
			{
				edtGridSize.Text = getBody(m_strRectiryString, "<GridSize>", "</GridSize>", 0);

				string strCenOff = getBody(m_strRectiryString, "<CenOff>", "</CenOff>", 0);

				string[] strCenOffs = strCenOff.Split(new char[] { ',' });

				if (strCenOffs.Length == 2)
				{
					try
					{
						m_fOffX = float.Parse(strCenOffs[0], CultureInfo.InvariantCulture);
						m_fOffY = float.Parse(strCenOffs[1], CultureInfo.InvariantCulture);
					}
					catch (Exception ex)
					{

					}
				}

				btnTest.Enabled = true;
				m_bCreatedOK = true;
			}
			
		}

		/// <summary>
		/// Toggles centre-setting mode. Entering it zeroes the offsets and regenerates, so the
		/// preview shows the uncorrected centre before the next click in pbView_MouseDown picks the
		/// new one.
		/// </summary>
		private void btnSetCenter_Click(object sender, EventArgs e)
		{
			if (m_bSetCenter)
			{
				btnSetCenter.BackColor = Color.Brown;
				m_bSetCenter = false;
			}
			else
			{
				//在鼠标点击后，重新计算（启动了btnSaveRectifyInfo_Click（））新的位置，使得校准后的镜头中心对准图片中心

				//为了避免连续调整中心的影响，先初始化中心点
				m_fOffX = 0;
				m_fOffY = 0;


				btnSaveRectifyInfo_Click(null, null);//显示点，以便对准
				btnSetCenter.BackColor = SystemColors.Highlight;
				m_bSetCenter = true;
			}
		}
    }
}

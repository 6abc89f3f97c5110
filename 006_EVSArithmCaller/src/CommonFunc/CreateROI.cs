/*
 * Builds integer polygon outlines for regions of interest: an annular sector, a circle, a rotated
 * rectangle and a rotated ellipse. Each method places vertices around the origin, turns them by an
 * angle with Geometry.rotateVector2D, then adds the center and truncates to int Point coordinates.
 * The methods share no state; too few vertices or too small an ellipse yields an empty array,
 * while rectangle sizes are clamped instead.
 */
using System;
using System.Drawing;

namespace CommonFunc
{
	public class CreateROI
	{
		public static Point[] createSector(float fCenX, float fCenY, float fInnerRadius, float fOuterRadius, float fStartAngle, float fEndAngle, int nVertNum)
		{
			if (nVertNum < 3)
			{
				return new Point[0];
			}
			Point[] result = new Point[nVertNum];
			// Folds the angular span into [-360, 360] so a sector never wraps around more than
			// once.
			while (fEndAngle - fStartAngle > 360f)
			{
				fEndAngle -= 360f;
			}
			while (fEndAngle - fStartAngle < -360f)
			{
				fEndAngle += 360f;
			}
			// Swapped radii make the outer arc always the larger one.
			if (fOuterRadius < fInnerRadius)
			{
				float fTemp = fOuterRadius;
				fOuterRadius = fInnerRadius;
				fInnerRadius = fTemp;
			}
			// Vertices are split between the arcs in proportion to their radii, e.g. 12 vertices
			// with radii 10 and 20 give ratio 1/3, so 4 inner and 8 outer; the outer arc always
			// keeps at least two.
			float fRatio = fInnerRadius / (fInnerRadius + fOuterRadius);
			int nInnerNum = (int)((float)nVertNum * fRatio);
			int nOuterNum = nVertNum - nInnerNum;
			float fOuterStep = (fEndAngle - fStartAngle) / (float)(nOuterNum - 1);
			// The outer arc runs from start to end angle and the inner arc runs back from end to
			// start, so the points trace one closed outline; a single inner vertex gets step zero
			// and sits at the end angle.
			float fInnerStep = nInnerNum > 1 ? (fStartAngle - fEndAngle) / (float)(nInnerNum - 1) : 0f;
			int nIndex = 0;
			for (int i = 0; i < nOuterNum; i++)
			{
				float fAngle = (float)i * fOuterStep + fStartAngle;
				float[] vec = new float[]
				{
					fOuterRadius,
					0f
				};
				Geometry.rotateVector2D(ref vec[0], ref vec[1], fAngle);
				result[nIndex].X = (int)(vec[0] + fCenX);
				result[nIndex].Y = (int)(vec[1] + fCenY);
				nIndex++;
			}
			for (int j = 0; j < nInnerNum; j++)
			{
				float fAngle = (float)j * fInnerStep + fEndAngle;
				float[] vec = new float[]
				{
					fInnerRadius,
					0f
				};
				Geometry.rotateVector2D(ref vec[0], ref vec[1], fAngle);
				result[nIndex].X = (int)(vec[0] + fCenX);
				result[nIndex].Y = (int)(vec[1] + fCenY);
				nIndex++;
			}
			return result;
		}

		public static Point[] createCircle(float fCenX, float fCenY, float fRadius, int nVertNum)
		{
			if (nVertNum < 3)
			{
				return new Point[0];
			}
			Point[] result = new Point[nVertNum];
			// Vertices are spaced evenly, starting on the +X axis at angle zero.
			float fStep = 360f / (float)nVertNum;
			for (int i = 0; i < nVertNum; i++)
			{
				float fAngle = (float)i * fStep;
				float[] vec = new float[]
				{
					fRadius,
					0f
				};
				Geometry.rotateVector2D(ref vec[0], ref vec[1], fAngle);
				result[i].X = (int)(vec[0] + fCenX);
				result[i].Y = (int)(vec[1] + fCenY);
			}
			return result;
		}

		public static Point[] createRect(float fCenX, float fCenY, float fWidth, float fHeight, float fAngle)
		{
			if (fWidth < 1f)
			{
				fWidth = 1f;
			}
			if (fHeight < 1f)
			{
				fHeight = 1f;
			}
			// Subtracting one makes the corners span the size inclusively in pixels, e.g. width 5
			// puts corners at -2 and +2; the clamp above keeps this from going negative.
			fWidth -= 1f;
			fHeight -= 1f;
			// Corners are produced in the order (-,-), (+,-), (+,+), (-,+) before rotation, so
			// they follow the rectangle's edges.
			Point[] result = new Point[4];
			float fX = -fWidth / 2f;
			float fY = -fHeight / 2f;
			Geometry.rotateVector2D(ref fX, ref fY, fAngle);
			result[0].X = (int)(fX + fCenX);
			result[0].Y = (int)(fY + fCenY);
			fX = fWidth / 2f;
			fY = -fHeight / 2f;
			Geometry.rotateVector2D(ref fX, ref fY, fAngle);
			result[1].X = (int)(fX + fCenX);
			result[1].Y = (int)(fY + fCenY);
			fX = fWidth / 2f;
			fY = fHeight / 2f;
			Geometry.rotateVector2D(ref fX, ref fY, fAngle);
			result[2].X = (int)(fX + fCenX);
			result[2].Y = (int)(fY + fCenY);
			fX = -fWidth / 2f;
			fY = fHeight / 2f;
			Geometry.rotateVector2D(ref fX, ref fY, fAngle);
			result[3].X = (int)(fX + fCenX);
			result[3].Y = (int)(fY + fCenY);
			return result;
		}

		public static Point[] createEllipse(float fCenX, float fCenY, float fHalfWidth, float fHalfHeight, float fAngle, int nVertNum)
		{
			if (nVertNum < 4 || (double)fHalfWidth < 0.0001 || (double)fHalfHeight < 0.0001)
			{
				return new Point[0];
			}
			Point[] result = new Point[nVertNum];
			float fA2 = fHalfWidth * fHalfWidth;
			float fB2 = fHalfHeight * fHalfHeight;
			// Each vertex angle is the polar angle of the point on the ellipse, not its parametric
			// angle.
			float fStep = 360f / (float)nVertNum;
			for (int i = 0; i < nVertNum; i++)
			{
				float fVertAngle = (float)i * fStep;
				// Near the X axis the tangent form x = 1/sqrt(1/a² + tan²/b²) is used, e.g. a=4,
				// b=2 at 0° gives (4, 0); near 90° and 270° the tangent grows without bound, so
				// the cotangent form below solves for y instead.
				if ((double)fVertAngle < 45.0 || ((double)fVertAngle > 135.0 && (double)fVertAngle < 225.0) || (double)fVertAngle > 315.0)
				{
					float fTan = (float)Math.Tan((double)(fVertAngle / 180f * 3.14159f));
					float fTan2 = fTan * fTan;
					float fX = (float)Math.Sqrt((double)(1f / (1f / fA2 + fTan2 / fB2)));
					// The square root is always positive, so the sign is set by the quadrant of
					// the angle.
					if ((double)fVertAngle > 90.0 && (double)fVertAngle < 270.0)
					{
						fX = -fX;
					}
					float fY = fTan * fX;
					Geometry.rotateVector2D(ref fX, ref fY, fAngle);
					result[i].X = (int)(fX + fCenX);
					result[i].Y = (int)(fY + fCenY);
				}
				else
				{
					float fRad = fVertAngle / 180f * 3.14159f;
					float fCot = (float)Math.Cos((double)fRad) / (float)Math.Sin((double)fRad);
					float fCot2 = fCot * fCot;
					float fY = (float)Math.Sqrt((double)(1f / (fCot2 / fA2 + 1f / fB2)));
					if ((double)fVertAngle > 180.0)
					{
						fY = -fY;
					}
					float fX = fCot * fY;
					Geometry.rotateVector2D(ref fX, ref fY, fAngle);
					result[i].X = (int)(fX + fCenX);
					result[i].Y = (int)(fY + fCenY);
				}
			}
			return result;
		}
	}
}

/*
 * Plain 2D and 3D geometry helpers that work on float arrays holding [x, y] points: rotations,
 * angles, cross products, point-on-line tests, line intersections, point-in-polygon tests, polygon
 * area, and a circle through three points, plus one wrapper that passes a point cloud to a native
 * plane fitter. Many line tests build on getLine2DIntersection. The on-line and distance checks
 * drop a perpendicular by rotating the direction 90° and intersecting with it, and the segment,
 * ray and half-line variants intersect the infinite lines first and then clip the result per axis.
 * For polygons, isInPoly2D fans triangles from the first vertex, while isInPoly clips ears found
 * by getVert using a caller-supplied winding flag, and it removes vertices from the list it is
 * given. No state is kept between calls, and results go into caller-supplied arrays or ref/out
 * parameters.
 */
using CommonFunc;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace CommonFunc
{
	/// <summary>
	/// Stateless static helpers. The constant 4.9E-324 is double.Epsilon, the smallest positive
	/// double, so comparisons against it behave almost as exact zero or sign tests rather than as a
	/// tolerance.
	/// </summary>
	public class Geometry
	{
		/// <summary>
		/// Native plane fit, using the cdecl convention. Its one-byte return is marshalled to bool,
		/// and the four coefficients are written back through the ref parameters.
		/// </summary>
		[DllImport("EVSArithm.dll", EntryPoint = "getApproximatePlane", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		protected static extern bool getApproximatePlaneDll(int nPointNum, IntPtr pfPoint3f, ref double pdA, ref double pdB, ref double pdC, ref double pdD);

		/// <summary>
		/// A point counts as on the ray only if it is first on the infinite line within fError.
		/// Example: with start (0,0), end (1,0) and point (-1,0), the dot product of (1,0) and
		/// (-1,0) is -1, so the result is false.
		/// </summary>
		public static bool IsAtHalfLine2D(float[] afLineStart, float[] afLineEnd, float[] afPoint, float fError)
		{
			bool result;
			if (!Geometry.IsAtLine2D(afLineStart, afLineEnd, afPoint, fError))
			{
				result = false;
			}
			else
			{
				// The point at the start counts as on the ray. This is checked per axis before the
				// dot test, because a near-zero offset vector would make the dot product about 0
				// and fail the "> 0" test.
				if (Math.Abs(afPoint[0] - afLineStart[0]) < fError && Math.Abs(afPoint[1] - afLineStart[1]) < fError)
				{
					result = true;
				}
				else
				{
					float[] array = new float[]
					{
						afLineEnd[0] - afLineStart[0],
						afLineEnd[1] - afLineStart[1]
					};
					float[] array2 = new float[]
					{
						afPoint[0] - afLineStart[0],
						afPoint[1] - afLineStart[1]
					};
					// The dot product of the ray direction and the start-to-point offset is
					// positive only when the point lies ahead of the start.
					float num = array[0] * array2[0] + array[1] * array2[1];
					if (num > 0f)
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Determinant of a 3×3 matrix given row by row (aRowCol), expanded by the rule of Sarrus.
		/// </summary>
		private static double getDet3(double a11, double a12, double a13, double a21, double a22, double a23, double a31, double a32, double a33)
		{
			return a11 * a22 * a33 + a12 * a23 * a31 + a21 * a32 * a13 - a31 * a22 * a13 - a21 * a12 * a33 - a32 * a23 * a11;
		}

		/// <summary>
		/// Needs at least three points, packed as x,y,z doubles. The array is pinned only for the
		/// native call. The native call's return value is passed on, so true means the library
		/// reported a fit. The plane is A*x + B*y + C*z + D = 0 as filled in by the library.
		/// </summary>
		public unsafe static bool getApproximatePlane(int nPointNum, double[] afPoint3f, out double A, out double B, out double C, out double D)
		{
			// The outputs are zeroed first, so they read zero when fewer than three points are
			// given.
			A = 0.0;
			B = 0.0;
			C = 0.0;
			D = 0.0;
			bool result;
			if (nPointNum < 3)
			{
				result = false;
			}
			else
			{
				// Only a pointer and the count are passed, so nothing here checks the array length
				// against nPointNum. The array must hold 3 * nPointNum doubles, and an empty array
				// throws on indexing element 0.
				fixed (double* ptr = &afPoint3f[0])
				{
					result = Geometry.getApproximatePlaneDll(nPointNum, new IntPtr((void*)ptr), ref A, ref B, ref C, ref D);
				}
			}
			return result;
		}

		public static bool IsAtLineSegment2D(float[] afLineStart, float[] afLineEnd, float[] afPoint, float fError)
		{
			bool result;
			// On the segment means on the ray from start toward end and also on the ray from end
			// toward start. The ends themselves pass through the start-point check in
			// IsAtHalfLine2D.
			if (Geometry.IsAtHalfLine2D(afLineStart, afLineEnd, afPoint, fError) && Geometry.IsAtHalfLine2D(afLineEnd, afLineStart, afPoint, fError))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public static float getDistancePoint2LineSegment2D(float[] afLineStart, float[] afLineEnd, float[] afPoint)
		{
			// The segment direction rotated by 90° gives a perpendicular. Its line through the
			// point meets the segment's line at the foot of the perpendicular.
			float num = afLineEnd[0] - afLineStart[0];
			float num2 = afLineEnd[1] - afLineStart[1];
			Geometry.rotateVector2D(ref num, ref num2, 90f);
			float[] array = new float[]
			{
				afPoint[0] + num,
				afPoint[1] + num2
			};
			float[] array2 = new float[2];
			float result;
			if (Geometry.getLine2DIntersection(afLineStart, afLineEnd, afPoint, array, array2))
			{
				float[] array3;
				// If the foot lies within the segment (0.0001 tolerance), the distance to the foot
				// is returned. Otherwise the nearer endpoint gives the distance. Example: segment
				// (0,0)-(2,0) and point (3,1) give a foot at (3,0), which is outside, so the
				// result is min(√10, √2) = √2.
				if (Geometry.IsAtLineSegment2D(afLineStart, afLineEnd, array2, 0.0001f))
				{
					array3 = new float[]
					{
						afPoint[0] - array2[0],
						afPoint[1] - array2[1]
					};
					result = (float)Math.Sqrt((double)(array3[0] * array3[0] + array3[1] * array3[1]));
				}
				else
				{
					array3 = new float[]
					{
						afPoint[0] - afLineStart[0],
						afPoint[1] - afLineStart[1]
					};
					float num3 = (float)Math.Sqrt((double)(array3[0] * array3[0] + array3[1] * array3[1]));
					float[] array4 = new float[]
					{
						afPoint[0] - afLineEnd[0],
						afPoint[1] - afLineEnd[1]
					};
					float num4 = (float)Math.Sqrt((double)(array4[0] * array4[0] + array4[1] * array4[1]));
					if (num3 < num4)
					{
						result = num3;
					}
					else
					{
						result = num4;
					}
				}
			}
			else
			{
				// float.MaxValue is returned when the perpendicular could not be intersected, for
				// example when start and end coincide.
				result = float.MaxValue;
			}
			return result;
		}

		/// <summary>
		/// Drops a perpendicular exactly as in getDistancePoint2LineSegment2D and compares the
		/// squared distance to the foot with fError², which avoids a square root. The comparison is
		/// strict, so a point exactly fError away is not on the line.
		/// </summary>
		public static bool IsAtLine2D(float[] afLineStart, float[] afLineEnd, float[] afPoint, float fError)
		{
			float num = afLineEnd[0] - afLineStart[0];
			float num2 = afLineEnd[1] - afLineStart[1];
			Geometry.rotateVector2D(ref num, ref num2, 90f);
			float[] array = new float[]
			{
				afPoint[0] + num,
				afPoint[1] + num2
			};
			float[] array2 = new float[2];
			bool result;
			if (Geometry.getLine2DIntersection(afLineStart, afLineEnd, afPoint, array, array2))
			{
				float[] array3 = new float[]
				{
					afPoint[0] - array2[0],
					afPoint[1] - array2[1]
				};
				if (array3[0] * array3[0] + array3[1] * array3[1] < fError * fError)
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}
			return result;
		}

		public static void rotateVector2D(ref float fX, ref float fY, float fAngle)
		{
			// Angles are in degrees, positive is counterclockwise in y-up axes, and a zero angle
			// leaves the vector untouched. Because cos(90°) in float is not exactly 0, rotating
			// (1,0) gives about (-4.4e-8, 1), so perpendiculars built by callers are almost but
			// not exactly axis-aligned.
			if (Math.Abs((double)fAngle) > 4.9E-324)
			{
				float num = fAngle / 180f * 3.14159274f;
				float num2 = fX;
				float num3 = fY;
				float num4 = (float)Math.Sin((double)num);
				float num5 = (float)Math.Cos((double)num);
				fX = num5 * num2 - num4 * num3;
				fY = num4 * num2 + num5 * num3;
			}
		}

		/// <summary>
		/// Outputs degrees. fAngleV is asin(y/length), in the range -90 to 90, and is 0 for a zero
		/// vector. fAngleH is measured from +z toward +x and wrapped into [0, 360).
		/// </summary>
		public static void Vector3DToAngle(float fX, float fY, float fZ, ref float fAngleH, ref float fAngleV)
		{
			float num = (float)Math.Sqrt((double)(fX * fX + fY * fY + fZ * fZ));
			if (num < 4.9E-324)
			{
				fAngleV = 0f;
			}
			else
			{
				fAngleV = (float)Math.Asin((double)(fY / num)) * 57.295776f;
			}
			// When z is 0 the arctangent would divide by zero, so the angle is set directly to π/2
			// or 3π/2 radians, depending on the sign of x, before the shared conversion to
			// degrees.
			if (Math.Abs(fZ) < 4.9E-324)
			{
				if (fX >= 0f)
				{
					fAngleH = 1.57079637f;
				}
				else
				{
					fAngleH = 4.712389f;
				}
			}
			else
			{
				// atan covers only -90° to 90°, so π is added for z < 0 to reach the back half.
				// Examples: (1,0,1) gives 45°, (-1,0,1) gives -45° which wraps to 315°, and
				// (0,0,-1) gives 180°.
				fAngleH = (float)Math.Atan((double)(fX / fZ));
				if (fZ < 0f)
				{
					fAngleH += 3.14159274f;
				}
			}
			fAngleH *= 57.295776f;
			while (fAngleH < 0f)
			{
				fAngleH += 360f;
			}
			while (fAngleH >= 360f)
			{
				fAngleH -= 360f;
			}
		}

		/// <summary>
		/// Signed angle in degrees from the first vector to the second: the unsigned 3D angle takes
		/// its sign from the 2D cross product. Example: (1,0) to (0,1) gives +90, and (0,1) to
		/// (1,0) gives -90. A zero-length vector gives 0.
		/// </summary>
		public static float Angle2D(float x1, float y1, float x2, float y2)
		{
			float num = Geometry.Angle3D(x1, y1, 0f, x2, y2, 0f);
			float num2 = Geometry.CrossProduct2D(x1, y1, x2, y2);
			if (num2 < 0f)
			{
				num = -num;
			}
			return num;
		}

		public static float Angle3D(float x1, float y1, float z1, float x2, float y2, float z2)
		{
			float num = x1 * x2 + y1 * y2 + z1 * z2;
			float num2 = (float)Math.Sqrt((double)(x1 * x1 + y1 * y1 + z1 * z1));
			float num3 = (float)Math.Sqrt((double)(x2 * x2 + y2 * y2 + z2 * z2));
			float result;
			// A zero-length vector has no direction, so the result is 0 rather than a division by
			// zero.
			if (Math.Abs((double)num2) < 4.9E-324 || Math.Abs((double)num3) < 4.9E-324)
			{
				result = 0f;
			}
			else
			{
				float num4 = num / (num2 * num3);
				// Rounding can push the cosine slightly past ±1, where Acos returns NaN, so the
				// value is clamped first.
				if ((double)num4 > 1.0)
				{
					num4 = 1f;
				}
				if ((double)num4 < -1.0)
				{
					num4 = -1f;
				}
				result = (float)Math.Acos((double)num4) * 180f / 3.14159274f;
			}
			return result;
		}

		/// <summary>
		/// Z component of the 2D cross product. It is positive when the second vector is
		/// counterclockwise from the first.
		/// </summary>
		private static float CrossProduct2D(float x1, float y1, float x2, float y2)
		{
			return x1 * y2 - x2 * y1;
		}

		public static void CrossProduct3D(float x1, float y1, float z1, float x2, float y2, float z2, ref float x3, ref float y3, ref float z3)
		{
			x3 = y1 * z2 - z1 * y2;
			y3 = z1 * x2 - x1 * z2;
			z3 = x1 * y2 - y1 * x2;
		}

		public static void nomalize2D(ref float x, ref float y)
		{
			float num = 0f;
			Geometry.nomalize3D(ref x, ref y, ref num);
		}

		/// <summary>
		/// A zero vector has no direction and is left unchanged rather than divided by zero.
		/// nomalize2D relies on this by passing z = 0.
		/// </summary>
		public static void nomalize3D(ref float x, ref float y, ref float z)
		{
			float num = (float)Math.Sqrt((double)(x * x + y * y + z * z));
			if (num > 4.9E-324)
			{
				x /= num;
				y /= num;
				z /= num;
			}
		}

		public static bool isLineSegment2DIntersected(float[] afLineStart1, float[] afLineEnd1, float[] afLineStart2, float[] afLineEnd2)
		{
			float num = afLineStart1[0];
			float num2 = afLineStart1[1];
			float num3 = afLineEnd1[0];
			float num4 = afLineEnd1[1];
			float num5 = afLineStart2[0];
			float num6 = afLineStart2[1];
			float num7 = afLineEnd2[0];
			float num8 = afLineEnd2[1];
			// First a bounding-box overlap test on both axes, then a straddle test: each segment's
			// endpoints must lie on opposite sides of, or touch, the other segment's line. Both
			// use ">=", so touching or collinear overlapping segments count as intersecting.
			return (double)Math.Max(num, num3) >= (double)Math.Min(num5, num7) && (double)Math.Max(num5, num7) >= (double)Math.Min(num, num3) && (double)Math.Max(num2, num4) >= (double)Math.Min(num6, num8) && (double)Math.Max(num6, num8) >= (double)Math.Min(num2, num4) && Geometry.CrossProduct2D(num5 - num, num6 - num2, num3 - num, num4 - num2) * Geometry.CrossProduct2D(num3 - num, num4 - num2, num7 - num, num8 - num2) >= 0f && Geometry.CrossProduct2D(num - num5, num2 - num6, num7 - num5, num8 - num6) * Geometry.CrossProduct2D(num7 - num5, num8 - num6, num3 - num5, num4 - num6) >= 0f;
		}

		public static bool getLine2DIntersection(float[] afLineStart1, float[] afLineEnd1, float[] afLineStart2, float[] afLineEnd2, float[] afResult)
		{
			// On every false return caused by parallel or degenerate input, the result keeps
			// float.MaxValue in both coordinates.
			afResult[0] = float.MaxValue;
			afResult[1] = float.MaxValue;
			double a = (double)(afLineStart1[0] - afLineEnd1[0]);
			double a2 = (double)(afLineStart1[1] - afLineEnd1[1]);
			double a3 = (double)(afLineStart2[0] - afLineEnd2[0]);
			double a4 = (double)(afLineStart2[1] - afLineEnd2[1]);
			bool result;
			// A zero x-difference marks a vertical line, which has no slope. If both lines are
			// vertical they are treated as non-intersecting. If only one is vertical, x is taken
			// from it and y is interpolated on the other line.
			if (Math.Abs(a) < 4.9E-324 || Math.Abs(a3) < 4.9E-324)
			{
				if (Math.Abs(a) < 4.9E-324 && Math.Abs(a3) < 4.9E-324)
				{
					result = false;
					return result;
				}
				if (Math.Abs(a) >= 4.9E-324)
				{
					double num = a / a2;
					if (Math.Abs(num) < 4.9E-324)
					{
						result = false;
						return result;
					}
					afResult[0] = afLineStart2[0];
					if (Math.Abs((double)(afLineEnd1[0] - afResult[0])) < 4.9E-324)
					{
						afResult[1] = afLineEnd1[1];
					}
					else if (Math.Abs((double)(afLineStart1[0] - afResult[0])) < 4.9E-324)
					{
						afResult[1] = afLineStart1[1];
					}
					else
					{
						// With r = (x1s - x)/(x1e - x), y = (r·y1e - y1s)/(r - 1) is the other
						// line's height at x. Example: line (0,0)-(2,2) at x = 1 gives r = -1 and
						// y = (-2 - 0)/(-2) = 1.
						float num2 = (afLineStart1[0] - afResult[0]) / (afLineEnd1[0] - afResult[0]);
						afResult[1] = (num2 * afLineEnd1[1] - afLineStart1[1]) / (num2 - 1f);
					}
				}
				else
				{
					double num = a3 / a4;
					if (Math.Abs(num) < 4.9E-324)
					{
						result = false;
						return result;
					}
					afResult[0] = afLineStart1[0];
					if (Math.Abs((double)(afLineEnd2[0] - afResult[0])) < 4.9E-324)
					{
						afResult[1] = afLineEnd2[1];
					}
					else if (Math.Abs((double)(afLineStart2[0] - afResult[0])) < 4.9E-324)
					{
						afResult[1] = afLineStart2[1];
					}
					else
					{
						float num2 = (afLineStart2[0] - afResult[0]) / (afLineEnd2[0] - afResult[0]);
						afResult[1] = (num2 * afLineEnd2[1] - afLineStart2[1]) / (num2 - 1f);
					}
				}
			}
			else
			{
				// Neither line is vertical, so the slope-intercept form is used: x = (b2 - b1)/(k1
				// - k2). Example: (0,0)-(2,2) and (0,2)-(2,0) give k1 = 1, b1 = 0, k2 = -1 and b2
				// = 2, so the result is (1,1). Equal slopes mean parallel lines and a false
				// return.
				double num = a2 / a;
				double num3 = a4 / a3;
				double num4 = afLineStart1[1] - num * afLineStart1[0];
				double num5 = afLineStart2[1] - num3 * afLineStart2[0];
				if (Math.Abs(num - num3) > 4.9E-324)
				{
					afResult[0] = (float)(num5 - num4) / (float)(num - num3);
					afResult[1] = (float)num * afResult[0] + (float)num4;
				}
				else
				{
					result = false;
					return result;
				}
			}
			result = true;
			return result;
		}

		/// <summary>
		/// Same algorithm as getLine2DIntersection, but near-parallel cases are rejected with a
		/// 0.17 threshold instead of double.Epsilon. Lines whose slopes differ by no more than
		/// 0.17, or a vertical line crossing one whose x/y direction ratio is below 0.17 in
		/// magnitude, give false with MaxValue in the result.
		/// </summary>
		public static bool getNearestLine2DIntersection(float[] afLineStart1, float[] afLineEnd1, float[] afLineStart2, float[] afLineEnd2, float[] afResult)
		{
			afResult[0] = float.MaxValue;
			afResult[1] = float.MaxValue;
			double a = (double)(afLineStart1[0] - afLineEnd1[0]);
			double a2 = (double)(afLineStart1[1] - afLineEnd1[1]);
			double a3 = (double)(afLineStart2[0] - afLineEnd2[0]);
			double num = (double)(afLineStart2[1] - afLineEnd2[1]);
			bool result;
			if (Math.Abs(a) < 4.9E-324 || Math.Abs(a3) < 4.9E-324)
			{
				if (Math.Abs(a) < 4.9E-324 && Math.Abs(a3) < 4.9E-324)
				{
					result = false;
					return result;
				}
				if (Math.Abs(a) >= 4.9E-324)
				{
					double num2 = a / a2;
					if (Math.Abs(num2) < 0.1700000017881393)
					{
						result = false;
						return result;
					}
					afResult[0] = afLineStart2[0];
					if (Math.Abs((double)(afLineEnd1[0] - afResult[0])) < 4.9E-324)
					{
						afResult[1] = afLineEnd1[1];
					}
					else if (Math.Abs((double)(afLineStart1[0] - afResult[0])) < 4.9E-324)
					{
						afResult[1] = afLineStart1[1];
					}
					else
					{
						float num3 = (afLineStart1[0] - afResult[0]) / (afLineEnd1[0] - afResult[0]);
						afResult[1] = (num3 * afLineEnd1[1] - afLineStart1[1]) / (num3 - 1f);
					}
				}
				else
				{
					num = a3 / num;
					if (Math.Abs(num) < 0.1700000017881393)
					{
						result = false;
						return result;
					}
					afResult[0] = afLineStart1[0];
					if (Math.Abs((double)(afLineEnd2[0] - afResult[0])) < 4.9E-324)
					{
						afResult[1] = afLineEnd2[1];
					}
					else if (Math.Abs((double)(afLineStart2[0] - afResult[0])) < 4.9E-324)
					{
						afResult[1] = afLineStart2[1];
					}
					else
					{
						float num3 = (afLineStart2[0] - afResult[0]) / (afLineEnd2[0] - afResult[0]);
						afResult[1] = (num3 * afLineEnd2[1] - afLineStart2[1]) / (num3 - 1f);
					}
				}
			}
			else
			{
				double num2 = a2 / a;
				double num4 = num / a3;
				double num5 = afLineStart1[1] - num2 * afLineStart1[0];
				double num6 = afLineStart2[1] - num4 * afLineStart2[0];
				if (Math.Abs(num2 - num4) > 0.1700000017881393)
				{
					afResult[0] = (float)(num6 - num5) / (float)(num2 - num4);
					afResult[1] = (float)num2 * afResult[0] + (float)num5;
				}
				else
				{
					result = false;
					return result;
				}
			}
			result = true;
			return result;
		}

		/// <summary>
		/// Both inputs are segments. The infinite-line intersection is checked against each
		/// segment's x and y ranges, with inclusive bounds. On a range failure afResult still holds
		/// the line intersection, not MaxValue.
		/// </summary>
		public static bool getLineSegment2DIntersection(float[] afLineStart1, float[] afLineEnd1, float[] afLineStart2, float[] afLineEnd2, float[] afResult)
		{
			bool result;
			if (!Geometry.getLine2DIntersection(afLineStart1, afLineEnd1, afLineStart2, afLineEnd2, afResult))
			{
				result = false;
				return result;
			}
			else if (afLineStart1[0] < afLineEnd1[0])
			{
				if ((double)afResult[0] < (double)afLineStart1[0] - 4.9E-324 || (double)afResult[0] > (double)afLineEnd1[0] + 4.9E-324)
				{
					result = false;
					return result;
				}
			}
			else if ((double)afResult[0] < (double)afLineEnd1[0] - 4.9E-324 || (double)afResult[0] > (double)afLineStart1[0] + 4.9E-324)
			{
				result = false;
				return result;
			}
			if (afLineStart1[1] < afLineEnd1[1])
			{
				if ((double)afResult[1] < (double)afLineStart1[1] - 4.9E-324 || (double)afResult[1] > (double)afLineEnd1[1] + 4.9E-324)
				{
					result = false;
					return result;
				}
			}
			else if ((double)afResult[1] < (double)afLineEnd1[1] - 4.9E-324 || (double)afResult[1] > (double)afLineStart1[1] + 4.9E-324)
			{
				result = false;
				return result;
			}
			if (afLineStart2[0] < afLineEnd2[0])
			{
				if ((double)afResult[0] < (double)afLineStart2[0] - 4.9E-324 || (double)afResult[0] > (double)afLineEnd2[0] + 4.9E-324)
				{
					result = false;
					return result;
				}
			}
			else if ((double)afResult[0] < (double)afLineEnd2[0] - 4.9E-324 || (double)afResult[0] > (double)afLineStart2[0] + 4.9E-324)
			{
				result = false;
				return result;
			}
			if (afLineStart2[1] < afLineEnd2[1])
			{
				if ((double)afResult[1] < (double)afLineStart2[1] - 4.9E-324 || (double)afResult[1] > (double)afLineEnd2[1] + 4.9E-324)
				{
					result = false;
					return result;
				}
			}
			else if ((double)afResult[1] < (double)afLineEnd2[1] - 4.9E-324 || (double)afResult[1] > (double)afLineStart2[1] + 4.9E-324)
			{
				result = false;
				return result;
			}
			result = true;
			return result;
		}

		/// <summary>
		/// The first input is an infinite line, so only the second segment's x and y ranges are
		/// enforced.
		/// </summary>
		public static bool getLineAndLineSegment2DIntersection(float[] afLineStart1, float[] afLineEnd1, float[] afLineStart2, float[] afLineEnd2, float[] afResult)
		{
			bool result;
			if (!Geometry.getLine2DIntersection(afLineStart1, afLineEnd1, afLineStart2, afLineEnd2, afResult))
			{
				result = false;
				return result;
			}
			else if (afLineStart2[0] < afLineEnd2[0])
			{
				if ((double)afResult[0] < (double)afLineStart2[0] - 4.9E-324 || (double)afResult[0] > (double)afLineEnd2[0] + 4.9E-324)
				{
					result = false;
					return result;
				}
			}
			else if ((double)afResult[0] < (double)afLineEnd2[0] - 4.9E-324 || (double)afResult[0] > (double)afLineStart2[0] + 4.9E-324)
			{
				result = false;
				return result;
			}
			if (afLineStart2[1] < afLineEnd2[1])
			{
				if ((double)afResult[1] < (double)afLineStart2[1] - 4.9E-324 || (double)afResult[1] > (double)afLineEnd2[1] + 4.9E-324)
				{
					result = false;
					return result;
				}
			}
			else if ((double)afResult[1] < (double)afLineEnd2[1] - 4.9E-324 || (double)afResult[1] > (double)afLineStart2[1] + 4.9E-324)
			{
				result = false;
				return result;
			}
			result = true;
			return result;
		}

		/// <summary>
		/// The first input is a ray from its start toward its end, and the second is a segment. Per
		/// axis, the point must not lie behind the start in the direction of the end. When the
		/// start and end share a coordinate, the else branch requires the point at or before the
		/// start, which holds on a vertical or horizontal ray.
		/// </summary>
		public static bool getHalfLineAndLineSegment2DIntersection(float[] afLineStart1, float[] afLineEnd1, float[] afLineStart2, float[] afLineEnd2, float[] afResult)
		{
			bool result;
			if (!Geometry.getLine2DIntersection(afLineStart1, afLineEnd1, afLineStart2, afLineEnd2, afResult))
			{
				result = false;
				return result;
			}
			else if (afLineStart2[0] < afLineEnd2[0])
			{
				if ((double)afResult[0] < (double)afLineStart2[0] - 4.9E-324 || (double)afResult[0] > (double)afLineEnd2[0] + 4.9E-324)
				{
					result = false;
					return result;
				}
			}
			else if ((double)afResult[0] < (double)afLineEnd2[0] - 4.9E-324 || (double)afResult[0] > (double)afLineStart2[0] + 4.9E-324)
			{
				result = false;
				return result;
			}
			if (afLineStart2[1] < afLineEnd2[1])
			{
				if ((double)afResult[1] < (double)afLineStart2[1] - 4.9E-324 || (double)afResult[1] > (double)afLineEnd2[1] + 4.9E-324)
				{
					result = false;
					return result;
				}
			}
			else if ((double)afResult[1] < (double)afLineEnd2[1] - 4.9E-324 || (double)afResult[1] > (double)afLineStart2[1] + 4.9E-324)
			{
				result = false;
				return result;
			}
			if (afLineStart1[0] < afLineEnd1[0])
			{
				if ((double)afResult[0] < (double)afLineStart1[0] - 4.9E-324)
				{
					result = false;
					return result;
				}
			}
			else if ((double)afResult[0] > (double)afLineStart1[0] + 4.9E-324)
			{
				result = false;
				return result;
			}
			if (afLineStart1[1] < afLineEnd1[1])
			{
				if ((double)afResult[1] < (double)afLineStart1[1] - 4.9E-324)
				{
					result = false;
					return result;
				}
			}
			else if ((double)afResult[1] > (double)afLineStart1[1] + 4.9E-324)
			{
				result = false;
				return result;
			}
			result = true;
			return result;
		}

		/// <summary>
		/// The first input is a ray and the second an infinite line, so only the ray's start-side
		/// bounds are applied, as in getHalfLineAndLineSegment2DIntersection.
		/// </summary>
		public static bool getHalfLineAndLine2DIntersection(float[] afLineStart1, float[] afLineEnd1, float[] afLineStart2, float[] afLineEnd2, float[] afResult)
		{
			bool result;
			if (!Geometry.getLine2DIntersection(afLineStart1, afLineEnd1, afLineStart2, afLineEnd2, afResult))
			{
				result = false;
			}
			else
			{
				if (afLineStart1[0] < afLineEnd1[0])
				{
					if ((double)afResult[0] < (double)afLineStart1[0] - 4.9E-324)
					{
						result = false;
						return result;
					}
				}
				else if ((double)afResult[0] > (double)afLineStart1[0] + 4.9E-324)
				{
					result = false;
					return result;
				}
				if (afLineStart1[1] < afLineEnd1[1])
				{
					if ((double)afResult[1] < (double)afLineStart1[1] - 4.9E-324)
					{
						result = false;
						return result;
					}
				}
				else if ((double)afResult[1] > (double)afLineStart1[1] + 4.9E-324)
				{
					result = false;
					return result;
				}
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Inside when the point is on the same side of all three edges, with either winding. Zero
		/// cross products count, so edges and vertices are inside.
		/// </summary>
		public static bool isInTriangle2D(float[] afPoint, float[] afP1, float[] afP2, float[] afP3)
		{
			float num = Geometry.CrossProduct2D(afP2[0] - afP1[0], afP2[1] - afP1[1], afPoint[0] - afP1[0], afPoint[1] - afP1[1]);
			float num2 = Geometry.CrossProduct2D(afP3[0] - afP2[0], afP3[1] - afP2[1], afPoint[0] - afP2[0], afPoint[1] - afP2[1]);
			float num3 = Geometry.CrossProduct2D(afP1[0] - afP3[0], afP1[1] - afP3[1], afPoint[0] - afP3[0], afPoint[1] - afP3[1]);
			bool result;
			if (num >= 0f && num2 >= 0f && num3 >= 0f)
			{
				result = true;
			}
			else if (num <= 0f && num2 <= 0f && num3 <= 0f)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// afPoints2DOfPoly is flat [x0, y0, x1, y1, …] with nVertNumOfPoly pairs. The point is
		/// tested against fan triangles (v0, vi, vi+1), and a hit in any triangle returns true.
		/// </summary>
		public static bool isInPoly2D(float[] afPoint, int nVertNumOfPoly, float[] afPoints2DOfPoly)
		{
			bool result;
			if (nVertNumOfPoly < 3)
			{
				result = false;
			}
			else
			{
				float[] afP = new float[]
				{
					afPoints2DOfPoly[0],
					afPoints2DOfPoly[1]
				};
				float[] array = new float[2];
				float[] afP2 = new float[2];
				for (int i = 1; i < nVertNumOfPoly - 1; i++)
				{
					array[0] = afPoints2DOfPoly[i * 2];
					array[1] = afPoints2DOfPoly[i * 2 + 1];
					afP2[0] = afPoints2DOfPoly[i * 2 + 2];
					afP2[1] = afPoints2DOfPoly[i * 2 + 3];
					if (Geometry.isInTriangle2D(afPoint, afP, array, afP2))
					{
						result = true;
						return result;
					}
				}
				result = false;
			}
			return result;
		}

		/// <summary>
		/// True when the signed area from getArea is positive, which for y-up axes means
		/// counterclockwise vertex order. The result is the bPolySign value that isInPoly and
		/// getVert expect.
		/// </summary>
		public static bool judgePolySign(ref List<float> vctPolyVert)
		{
			bool result;
			if (Geometry.getArea(ref vctPolyVert) > 4.9E-324)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public static double getDistance(float[] p1, float[] p2)
		{
			double num = (double)(p1[0] - p2[0]);
			double num2 = (double)(p1[1] - p2[1]);
			return Math.Sqrt(num * num + num2 * num2);
		}

		/// <summary>
		/// Signed area of a polygon given as flat x,y pairs, summed over fan triangles from vertex
		/// 0. Each triangle's size comes from Heron's formula and its sign from the cross product.
		/// Example: square (0,0),(1,0),(1,1),(0,1) gives triangles of +0.5 and +0.5, so the area is
		/// 1.0. Fewer than three vertices give 0.
		/// </summary>
		public static double getArea(ref List<float> vctPolyVert)
		{
			int num = vctPolyVert.Count / 2;
			double result;
			if (num < 3)
			{
				result = 0.0;
			}
			else
			{
				double num2 = 0.0;
				float[] p = new float[]
				{
					vctPolyVert[0],
					vctPolyVert[1]
				};
				float[] array = new float[2];
				float[] array2 = new float[2];
				for (int i = 1; i < num - 1; i++)
				{
					array[0] = vctPolyVert[i * 2];
					array[1] = vctPolyVert[i * 2 + 1];
					array2[0] = vctPolyVert[i * 2 + 2];
					array2[1] = vctPolyVert[i * 2 + 3];
					double distance = Geometry.getDistance(p, array);
					double distance2 = Geometry.getDistance(p, array2);
					double distance3 = Geometry.getDistance(array, array2);
					double num3 = (distance + distance2 + distance3) / 2.0;
					double num4 = num3 * (num3 - distance) * (num3 - distance2) * (num3 - distance3);
					// The square root is taken only when the Heron product is positive. Otherwise,
					// such as for a degenerate triangle, the raw product is added as it is.
					if (num4 > 4.9E-324)
					{
						num4 = Math.Sqrt(num4);
					}
					double[] array3 = new double[2];
					array3[0] = (double)(array[0] - p[0]);
					array3[1] = (double)(array[1] - p[1]);
					double[] array4 = new double[2];
					array4[0] = (double)(array2[0] - p[0]);
					array4[1] = (double)(array2[1] - p[1]);
					// A negative or zero cross product subtracts the triangle, so clockwise order
					// yields a negative total.
					if (array3[0] * array4[1] - array4[0] * array3[1] < 4.9E-324)
					{
						num2 -= num4;
					}
					else
					{
						num2 += num4;
					}
				}
				result = num2;
			}
			return result;
		}

		/// <summary>
		/// Ear clipping: each ear found by getVert is tested, and on a miss its vertex is removed
		/// from vctPolyVert. The caller's list is therefore shortened in place and should be a
		/// copy. The loop ends with false once getVert returns -1.
		/// </summary>
		public static bool isInPoly(float[] afPoint, ref List<float> vctPolyVert, bool bPolySign)
		{
			int num = Geometry.getVert(bPolySign, ref vctPolyVert);
			float[] p = new float[2];
			float[] p2 = new float[2];
			float[] p3 = new float[2];
			while (num >= 0)
			{
				int num2 = vctPolyVert.Count / 2;
				int num3 = (num + num2 - 1) % num2;
				int num4 = (num + 1) % num2;
				p[0] = vctPolyVert[num * 2];
				p[1] = vctPolyVert[num * 2 + 1];
				p2[0] = vctPolyVert[num3 * 2];
				p2[1] = vctPolyVert[num3 * 2 + 1];
				p3[0] = vctPolyVert[num4 * 2];
				p3[1] = vctPolyVert[num4 * 2 + 1];
				if (Geometry.isInTriangle(afPoint, p2, p, p3))
				{
					return true;
				}
				// The y entry is removed before the x entry so the index num*2 still points at x.
				vctPolyVert.RemoveAt(num * 2 + 1);
				vctPolyVert.RemoveAt(num * 2);
				num = Geometry.getVert(bPolySign, ref vctPolyVert);
			}
			return false;
		}

		/// <summary>
		/// Returns the first vertex index that is an ear: convex for the given winding, with none
		/// of the other n-3 vertices inside its triangle. Returns -1 for fewer than three vertices
		/// or when no ear is found.
		/// </summary>
		public static int getVert(bool bPolySign, ref List<float> vctPolyVert)
		{
			int num = vctPolyVert.Count / 2;
			int result;
			if (num < 3)
			{
				result = -1;
			}
			else
			{
				float[] p = new float[2];
				float[] p2 = new float[2];
				float[] p3 = new float[2];
				float[] p4 = new float[2];
				for (int i = 0; i < num; i++)
				{
					int num2 = i;
					int num3 = (i + num - 1) % num;
					int num4 = (i + 1) % num;
					p[0] = vctPolyVert[num2 * 2];
					p[1] = vctPolyVert[num2 * 2 + 1];
					p2[0] = vctPolyVert[num3 * 2];
					p2[1] = vctPolyVert[num3 * 2 + 1];
					p3[0] = vctPolyVert[num4 * 2];
					p3[1] = vctPolyVert[num4 * 2 + 1];
					// (prev - cur) × (next - cur) is negative at a convex vertex of a
					// counterclockwise polygon. Example: in the square (0,0),(1,0),(1,1),(0,1),
					// vertex (1,0) gives (-1,0) × (0,1) = -1, which is an ear candidate when
					// bPolySign is true.
					double num5 = Geometry.CrossProduct(p, p2, p3);
					if ((num5 > 4.9E-324 && !bPolySign) || (num5 < -4.9E-324 && bPolySign))
					{
						bool flag = false;
						for (int j = 0; j < num - 3; j++)
						{
							// Indices i+2 … i+n-2, taken modulo n, are exactly the vertices
							// outside the candidate triangle.
							int num6 = (j + i + 2) % num;
							p4[0] = vctPolyVert[num6 * 2];
							p4[1] = vctPolyVert[num6 * 2 + 1];
							if (Geometry.isInTriangle(p4, p2, p, p3))
							{
								flag = true;
								break;
							}
						}
						if (!flag)
						{
							result = i;
							return result;
						}
					}
				}
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// Cross product (p1 - p) × (p2 - p) computed in double. It is positive when p2 is
		/// counterclockwise of p1 as seen from p.
		/// </summary>
		public static double CrossProduct(float[] p, float[] p1, float[] p2)
		{
			double[] array = new double[2];
			array[0] = (double)(p1[0] - p[0]);
			array[1] = (double)(p1[1] - p[1]);
			double[] array2 = new double[2];
			array2[0] = (double)(p2[0] - p[0]);
			array2[1] = (double)(p2[1] - p[1]);
			return array[0] * array2[1] - array2[0] * array[1];
		}

		/// <summary>
		/// Inside when the three edge cross products share a sign. The comparisons against
		/// double.Epsilon let zero match either branch, so boundary points are inside.
		/// </summary>
		public static bool isInTriangle(float[] p, float[] p1, float[] p2, float[] p3)
		{
			double num = Geometry.CrossProduct(p1, p2, p);
			double num2 = Geometry.CrossProduct(p2, p3, p);
			double num3 = Geometry.CrossProduct(p3, p1, p);
			bool result;
			if (num >= 4.9E-324 && num2 >= 4.9E-324 && num3 >= 4.9E-324)
			{
				result = true;
			}
			else if (num <= 4.9E-324 && num2 <= 4.9E-324 && num3 <= 4.9E-324)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Projects the point onto the line: t = (offset·direction)/|direction|², and the foot is
		/// start + t·direction. Example: point (1,1) on line (0,0)-(2,0) gives t = 0.5 and the foot
		/// (1,0). The start and end must differ, since the divisor is the squared length.
		/// </summary>
		public static void getVerticalPoint(float[] afPoint, float[] afLineStart, float[] afLineEnd, float[] afResult)
		{
			float num = afPoint[0] - afLineStart[0];
			float num2 = afPoint[1] - afLineStart[1];
			float num3 = afLineEnd[0] - afLineStart[0];
			float num4 = afLineEnd[1] - afLineStart[1];
			float num5 = (num * num3 + num2 * num4) / (num3 * num3 + num4 * num4);
			afResult[0] = num3 * num5 + afLineStart[0];
			afResult[1] = num4 * num5 + afLineStart[1];
		}

		/// <summary>
		/// Circumcircle from the intersection of the perpendicular bisectors of P1P2 and P2P3.
		/// Example: (0,0),(2,0),(0,2) give a center of about (1,1) and a radius of about √2.
		/// Collinear points make the bisectors parallel, which returns false with a default center
		/// and zero radius.
		/// </summary>
		public static bool createCircle(PointF pcP1, PointF pcP2, PointF pcP3, out PointF pcCenter, out float fRadius)
		{
			float[] array = new float[]
			{
				pcP2.X - pcP1.X,
				pcP2.Y - pcP1.Y
			};
			float[] array2 = new float[]
			{
				pcP3.X - pcP2.X,
				pcP3.Y - pcP2.Y
			};
			// Halving is not needed for direction. It only sets where each bisector's second point
			// lies, at the midpoint plus the rotated half-vector.
			array[0] /= 2f;
			array[1] /= 2f;
			array2[0] /= 2f;
			array2[1] /= 2f;
			Geometry.rotateVector2D(ref array[0], ref array[1], 90f);
			Geometry.rotateVector2D(ref array2[0], ref array2[1], 90f);
			float[] afPoint = new float[]
			{
				(pcP2.X + pcP1.X) / 2f,
				(pcP2.Y + pcP1.Y) / 2f
			};
			float[] afLineEnd = new float[]
			{
				afPoint[0] + array[0],
				afPoint[1] + array[1]
			};
			float[] afPoint2 = new float[]
			{
				(pcP3.X + pcP2.X) / 2f,
				(pcP3.Y + pcP2.Y) / 2f
			};
			float[] afLineEnd2 = new float[]
			{
				afPoint2[0] + array2[0],
				afPoint2[1] + array2[1]
			};
			float[] array3 = new float[2];
			pcCenter = default(PointF);
			fRadius = 0f;
			bool result = Geometry.getLine2DIntersection(afPoint, afLineEnd, afPoint2, afLineEnd2, array3);
			if (result)
			{
				pcCenter.X = array3[0];
				pcCenter.Y = array3[1];
				float num = array3[0] - pcP1.X;
				float num2 = array3[1] - pcP1.Y;
				fRadius = (float)Math.Sqrt((double)(num * num + num2 * num2));
			}
			return result;
		}
	}
}

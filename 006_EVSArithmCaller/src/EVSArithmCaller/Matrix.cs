/*
 * Provides helpers for 3x3 homogeneous 2D transforms stored as flat float[9] arrays in
 * column-major order, so an element's index is column*3+row and the translation sits at indices 6
 * and 7. Every helper does nothing when an array does not have exactly nine elements. Callers
 * build a transform by filling a temporary with translationMatrix or rotationMatrix, multiplying
 * it onto the current matrix into a separate result array, then copying back with copyMatrix.
 */
using System;

namespace EVSArithmCaller
{
    class Matrix
    {
        public static void loadIdentityMatrix(float[] afMtx)
        {
            if (afMtx.Length != 9) return;

            for (int i = 0; i < 9; i++) afMtx[i] = 0;
            afMtx[0] = 1;
            afMtx[4] = 1;
            afMtx[8] = 1;
        }

        public static void copyMatrix(float[] afMtx1, float[] afMtx2)
        {
            if (afMtx1.Length != 9 || afMtx2.Length != 9) return;

            for (int i = 0; i < 9; i++) afMtx2[i] = afMtx1[i];
        }

        /// <summary>
        /// Computes afMtx1 times afMtx2; the result array must be separate from both inputs,
        /// because its entries are written while the inputs are still being read.
        /// </summary>
        public static void multiplyMatrix(float[] afMtx1, float[] afMtx2, float[] afMtxResult)
        {
            if (afMtx1.Length != 9 || afMtx2.Length != 9 || afMtxResult.Length != 9) return;

            afMtxResult[0] = afMtx1[0] * afMtx2[0] + afMtx1[3] * afMtx2[1] + afMtx1[6] * afMtx2[2];
            afMtxResult[3] = afMtx1[0] * afMtx2[3] + afMtx1[3] * afMtx2[4] + afMtx1[6] * afMtx2[5];
            afMtxResult[6] = afMtx1[0] * afMtx2[6] + afMtx1[3] * afMtx2[7] + afMtx1[6] * afMtx2[8];

            afMtxResult[1] = afMtx1[1] * afMtx2[0] + afMtx1[4] * afMtx2[1] + afMtx1[7] * afMtx2[2];
            afMtxResult[4] = afMtx1[1] * afMtx2[3] + afMtx1[4] * afMtx2[4] + afMtx1[7] * afMtx2[5];
            afMtxResult[7] = afMtx1[1] * afMtx2[6] + afMtx1[4] * afMtx2[7] + afMtx1[7] * afMtx2[8];

            afMtxResult[2] = afMtx1[2] * afMtx2[0] + afMtx1[5] * afMtx2[1] + afMtx1[8] * afMtx2[2];
            afMtxResult[5] = afMtx1[2] * afMtx2[3] + afMtx1[5] * afMtx2[4] + afMtx1[8] * afMtx2[5];
            afMtxResult[8] = afMtx1[2] * afMtx2[6] + afMtx1[5] * afMtx2[7] + afMtx1[8] * afMtx2[8];
        }

        public static void translationMatrix(float x, float y, float[] afMtx)
        {
            if (afMtx.Length != 9) return;
            loadIdentityMatrix(afMtx);
            afMtx[6] = x;
            afMtx[7] = y;
        }


        public static void scalingMatrix3(float x, float y, float[] afMtx)
        {
            if (afMtx.Length != 9) return;
            loadIdentityMatrix(afMtx);
            afMtx[0] = x;
            afMtx[4] = y;
        }

        /// <summary>
        /// Angle is in degrees and is converted using 3.14159 as pi, and magnitudes under 0.0001
        /// leave the identity. Index 1 holds sin and index 3 holds -sin, so the point (1,0) at 90
        /// degrees maps to about (0,1).
        /// </summary>
        public static void rotationMatrix(float angle, float[] afMtx)
        {
            if (afMtx.Length != 9) return;

            float s = 0;
            float c = 0;

            loadIdentityMatrix(afMtx);

            if (Math.Abs(angle) < 0.0001) return;

            s = (float)Math.Sin(angle / 180d * 3.14159);
            c = (float)Math.Cos(angle / 180d * 3.14159);

            afMtx[0] = c;
            afMtx[3] = -s;
            afMtx[6] = 0;
            afMtx[1] = s;
            afMtx[4] = c;
            afMtx[7] = 0;
            afMtx[2] = 0;
            afMtx[5] = 0;
            afMtx[8] = 1;
        }
    }
}

/* Stand-in for the maker's PictureProcess.dll (8/16-bit picture operations that part 013 calls): every
   called export with its signature; each leaves the pictures as they are, getSmallPoints finds no point
   and getAverage answers -1 (failure). */
#include <stdbool.h>

void DIB2Gray(unsigned char *puchDIB, unsigned char *puchGray, int nWidth, int nStrideGray, int nHeight) { }
void DIB2GrayExt(unsigned char *puchDIB, unsigned char *puchGray, int nWidth, int nStrideGray, int nHeight, int nType) { }
void Gray2DIB(unsigned char *puchGray, unsigned char *puchDIB, int nWidth, int nHeight, int nStrideGray) { }
void moveGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nOffX, int nOffY) { }
void scaleGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, unsigned char *puchDstGray, int nDstWidth, int nDstStride, int nDstHeight) { }
void scaleSmallDeg(unsigned char *pchDestGray, int nWidthDst, int nStrideDst, int nHeightDst, unsigned char *pchSrcGray, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg) { }
void scaleLargeDeg(unsigned char *pchDestGray, int nWidthDst, int nStrideDst, int nHeightDst, unsigned char *pchSrcGray, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg) { }
void scaleSmallDegExt(unsigned char *pchDestGray, int nWidthDst, int nStrideDst, int nHeightDst, int nStartXDst, int nStartYDst, unsigned char *pchSrcGray, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg) { }
void scaleLargeDegExt(unsigned char *pchDestGray, int nWidthDst, int nStrideDst, int nHeightDst, int nStartXDst, int nStartYDst, unsigned char *pchSrcGray, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg) { }
void enlargeGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nRadius, float fRatio) { }
void scaleDIB(unsigned char *puchDIB, int nWidth, int nHeight, unsigned char *puchDstDIB, int nDstWidth, int nDstHeight) { }
void overlay(unsigned char *puchPicDst, unsigned char *puchPicSrc, int nWidth, int nHeight, int nStrideDst, int nStrideSrc) { }
void DIBGetRChannel(unsigned char *puchDIB, unsigned char *puchGray, int nWidth, int nStrideGray, int nHeight) { }
void DIBGetGChannel(unsigned char *puchDIB, unsigned char *puchGray, int nWidth, int nStrideGray, int nHeight) { }
void DIBGetBChannel(unsigned char *puchDIB, unsigned char *puchGray, int nWidth, int nStrideGray, int nHeight) { }
void Gray2Mono(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nStartThresh, int nEndThresh, bool bInverse) { }
void expand(unsigned char *puchMono, int nWidth, int nStride, int nHeight, int nTimes, bool bNeighbour8) { }
void erode(unsigned char *puchMono, int nWidth, int nStride, int nHeight, int nTimes, bool bNeighbour8) { }
void expandKeepShape(unsigned char *puchMono, int nWidth, int nStride, int nHeight, int nTimes, float fAcc) { }
void erodeKeepShape(unsigned char *puchMono, int nWidth, int nStride, int nHeight, int nTimes, float fAcc) { }
void AutoThreshold(unsigned char *puchGray, int nWidth, int nStride, int nHeight) { }
void inverseGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight) { }
void Gamma(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fGamma) { }
void Bigamma(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fGamma) { }
void fitHistogram(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fBlackCut, float fWhiteCut) { }
void AdjustGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nAddBrightness) { }
void AdjustDIB(unsigned char *puchDIB, int nWidth, int nHeight, int nAddBrightNessR, int nAddBrightNessG, int nAddBrightNessB) { }
void findDetail(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nMaxDetailWidth, bool bHer, bool bVer, bool bBorderCut, bool bBrightDetail, bool bDarkDetail) { }
void filterDetail(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nMaxDetailWidth, bool bHer, bool bVer, bool bBorderCut) { }
void filterArea(unsigned char *puchMono, int nWidth, int nStride, int nHeight, int nMinArea, int nMaxArea, bool bWhiteArea) { }
void keepArea(unsigned char *puchMono, int nWidth, int nStride, int nHeight, int nMinArea, int nMaxArea, bool bWhiteArea) { }
void getSubGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, unsigned char *puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY) { }
void getSubGrayExt(unsigned char *puchGray, int nWidth, int nStride, int nHeight, unsigned char *puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nCenX, int nCenY, float fAngle) { }
void getSubDIB(unsigned char *puchDIB, int nWidth, int nHeight, unsigned char *puchSubDIB, int nSubWidth, int nSubHeight, int nStartX, int nStartY) { }
void getSubDIBExt(unsigned char *puchDIB, int nWidth, int nHeight, unsigned char *puchSubDIB, int nSubWidth, int nSubHeight, int nCenX, int nCenY, float fAngle) { }
void setSubGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, unsigned char *puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY) { }
void setSubDIB(unsigned char *puchDIB, int nWidth, int nHeight, unsigned char *puchSubDIB, int nSubWidth, int nSubHeight, int nStartX, int nStartY) { }
void FastBlur(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nRadius) { }
void GaussianBlur(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fSigma) { }
void GaussianBlurFast(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fSigma) { }
void adjustContrast(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fRatio, int nGrayOffset) { }
void adjustContrastExt(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fRatio, int nStart, int nEnd) { }
void MaxValueGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nRatio) { }
void MaxValueGrayExt(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nRatio, bool bHer) { }
void MinValueGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nRatio) { }
void MinValueGrayExt(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nRatio, bool bHer) { }
void findBorderGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nOperator) { }
void flip(unsigned char *puchGray, int nWidth, int nStride, int nHeight, bool bHer, bool bVer) { }
int getSmallPoints(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nPointWidth, int nThreshold, float *pfBuff, int nBuffLen) { return 0; }
float getAverage(unsigned char *puchGray, int nWidth, int nStride, int nHeight) { return -1.0f; }
void correctBrightness(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fDarkenRatio) { }
void correctBrightnessWithWhiteBoard(unsigned char *puchGray, unsigned char *puchWhiteBoard, int nWidth, int nStride, int nHeight) { }
void expandBorder(unsigned char *puchMono, int nWidth, int nStride, int nHeight, int nDir, int nTimes) { }
void erodeBorder(unsigned char *puchMono, int nWidth, int nStride, int nHeight, int nDir, int nTimes) { }
void extractBorder(unsigned char *puchGray, int nWidth, int nStride, int nHeight, bool bHer, bool bVer) { }
void findThreadObjects(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nMinContrast, int nMaxThreadGap, float fScale) { }
void ShadingCorrection(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nRadius) { }
void strengthBorder(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fRatio) { }
void subtractGray(unsigned char *puchGrayDst, unsigned char *puchGraySrc, int nWidth, int nStride, int nHeight) { }
void TransformGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fAngle, float fMovX, float fMovY, float fScaleW, float fScaleH) { }
void TransformGray16(unsigned short *puchGray, int nWidth, int nStride, int nHeight, float fCenX, float fCenY, float fAngle, float fMovX, float fMovY, float fScaleW, float fScaleH) { }
void rotateAndMove(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fRotCenX, float fRotCenY, float fAngle, float fMoveX, float fMoveY, int nBackVal) { }
void rotateAndMoveDIB(unsigned char *puchDIB, int nWidth, int nHeight, float fRotCenX, float fRotCenY, float fAngle, float fMoveX, float fMoveY, int nBackVal) { }
void rotateAndMoveGray16(unsigned short *puchGray16, int nWidth, int nStride, int nHeight, float fRotCenX, float fRotCenY, float fAngle, float fMoveX, float fMoveY, int nBackVal) { }
void TransformDIB(unsigned char *puchGray, int nWidth, int nHeight, float fAngle, int nCenX, int nCenY, float fScaleW, float fScaleH, int nMovX, int nMovY) { }
void MiddleValueXYOr(unsigned char *puchGray, int nWidth, int nStride, int nHeight, bool bKeepBright, int nRadius) { }
void MiddleValue(unsigned char *puchGray, int nWidth, int nStride, int nHeight, bool bX, int nRadius) { }
void getSubGrayScale(unsigned char *puchGray8, int nWidth, int nStride, int nHeight, unsigned char *puchSubGray8, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY, int nScaleDeg, bool bAvg) { }
void adjustBrightnessLinear(unsigned char *puchGray8, int nWidth, int nStride, int nHeight, int nLeftTop, int nRightTop, int nLeftBtm, int nRightBtm) { }
void smartBrightnessCorrect(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nReplaceType, int nErr, int nAcc) { }
void MaxMinGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nRadius, int nAcc) { }
void TopHistogramGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fWhiteCut) { }
void BottomHistogramGray(unsigned char *puchGray, int nWidth, int nStride, int nHeight, float fBlackCut) { }
void mergeGray8s(unsigned char *puchGrayResult, unsigned char **puchGray, int nWidth, int nStride, int nHeight, int nPicNum, int nType) { }
void mergeGray16s(unsigned short *puchGrayResult, unsigned short **puchGray, int nWidth, int nStride, int nHeight, int nPicNum, int nType) { }
void correctBrightnessLinear(unsigned char *puchGray, int nWidth, int nStride, int nHeight, int nThresh, bool bWhite) { }

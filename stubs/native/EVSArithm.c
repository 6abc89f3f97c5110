/* Plain stand-in for the maker's native vision library EVSArithm.dll (not available here): every export that
   part 006 calls, with its signature; each answers "nothing found" or its failure code and does no image work. */
#include <stdbool.h>

/* Counts, sizes and measured values: 0, nothing found. */
int countMatchGray8Ext(int nTmplID, void* puchGray, int nWidth, int nStride, int nHeight, float fMaxRotation, float fShapeMatchRatio, float fMatchRatio, void* pfRtBuff, int nBuffLen, int nMaxShapeNum, int nMaxContentNum, void* pnSearchROIRect) { return 0; }
int countPosWithQR(void* puchGray, int nWidth, int nHeight, void* pfPhyCoords, void* pfPixCoords, int nMaxCoordNum, int nDenoise, bool bSingle) { return 0; }
int detectBorderBurr(void* puchGray, int nWidth, int nStride, int nHeight, void* pfPathVerts, int nVertNum, int nFlawMinThickness, int nFlawMinSize, int nFlawMaxWidth, int nFlawMaxHeight, int nContrast, void* pnFlaw, int nBuffLen, void* Mask) { return 0; }
int findMarkExt(void* puchGray, int nWidth, int nStride, int nHeight, void* puchTmpl, int nWidthTmpl, int nTmplStride, int nHeightTmpl, int nAccDeg, int nInaccuracyDeg, float fMinMatch, bool bUseMaskSrc, bool bUseMaskTmpl, bool bInverseSensative, void* pnBuff, int nBuffLen) { return 0; }
int findScratch(void* puchGray8, int nWidth, int nStride, int nHeight, int ProbeLen, float ContainRatio, int MaxThickess, int Contrast, int ScratchType, int MinSize, int Acc, int* ScratchInfo, int BuffLen, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI, void* Mask) { return 0; }
int getAreaRoundness(void* puchMono, int nWidth, int nStride, int nHeight, int nMinSize, int nMaxSize, int nMinDis, int nSmoothEdge, bool bRemoveBorder, bool Inverse, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI, float* pfResult, int nBuffLen) { return 0; }
int getAreas(void* puchGray, int nWidth, int nStride, int nHeight, int nThresh, bool bWhiteOrBlack, int nMinSize, int nMaxSize, int nMinDis, void* pnReBuff, int nBuffLen, bool bFilterBorderArea, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI, void* puchMask) { return 0; }
int getAreasAttributes(void* puchMono, int nWidth, int nStride, int nHeight, int nMinArea, float* pfRtBuff, int nBuffLen) { return 0; }
int getAreasInRingStrip(void* puchGray, int nWidth, int nStride, int nHeight, int nContrast, int nScanWidth, bool bWhite, bool bBlack, int nMinSize, int nMaxSize, void* pnReBuff, int nBuffLen, bool bFilterBorderArea, float fStartRadius, float fEndRadius, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI) { return 0; }
int getAreaSize(float* pfVerts, int nVertnum, int nROIX, int nROIY, int nROIWidth, int nROIHeight, int nExpand) { return 0; }
int getAverageBrightnessInROI(void* puchGray8, int nWidth, int nStride, int nHeight, int nROIX, int nROIY, int nROIWidth, int nROIHeight) { return 0; }
int getCharactors(int nTmplID, void* pnVerts, int nMaxPointsNum) { return 0; }
int getCharAreas(void* puchGray, int nWidth, int nStride, int nHeight, bool bHer, int nCharSegThresh, int nMainAreaThresh, int nMinWidth, int nMaxWidth, int nMinHeight, int nMargin, int nBlurRadius, bool bDeviationProject, int nSegLen, void* pnResult, int nBuffLen) { return 0; }
int getGrayAverage(void* puchGray, int nWidth, int nStride, int nHeight, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI) { return 0; }
int getGrayMidVal(void* puchGray, int nWidth, int nStride, int nHeight, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI) { return 0; }
int getOSTU(void* puchGray, int nWidth, int nStride, int nHeight) { return 0; }

/* Searches and fits: false, nothing found. */
bool countRectifyMatrix(void* pchFormatedString, void* pfMatrix2f, int nWidth, int nHeight) { return false; }
bool DetectFlaws(void* puchGrayTmpl, int nWidthTmpl, int nStrideTmpl, int nHeightTmpl, void* puchGray, int nWidth, int nStride, int nHeight, float fMaxRot, int nFlawSize, int nFlawContrast, int nMaxFlawWidth, float fMinMatch, void* szRtBuff, int nBuffLen, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI) { return false; }
bool getApproximatePlane(int nPointNum, void* pfPoint3f, double* pdA, double* pdB, double* pdC, double* pdD) { return false; }
bool getStraightness(void* puchGray, int nWidth, int nStride, int nHeight, int nROIHalfWidth, int nROIHalfHeight, int nROICenterX, int nROICenterY, float fROIRotateAngle, int nSegNum, int nDenoiseWidth, int nScanLinePerGroup, int nContrastThreshold, int nDarkToBright, int nScanType, float* pfResultLine, float* pfVerts, float* fStraightness) { return false; }
bool GraspAngle(void* puchGray, int nWidth, int nStride, int nHeight, int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius, float fStartAngle, float fEndAngle, int nDarkToBright, int nContrastThreshold, int nSegNum, int nDenoiseWidth, void* pfBaseAngle, void* pfAngle, void* pfVerts, int nScanType) { return false; }
bool GraspCircle(void* puchGray, int nWidth, int nStride, int nHeight, int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius, float fStartAngle, float fEndAngle, bool bInnerToOuter, int nDarkToBright, int nContrastThreshold, int nSectorNum, int nDenoiseWidth, int nScanLinePerGroup, int nScanType, bool bStabilize, int nStabilizeWidth, int nSubPixDeg, void* pfCircle, void* pfVerts) { return false; }
bool GraspCircleSmart(void* puchGray, int nWidth, int nStride, int nHeight, int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius, float fStartAngle, float fEndAngle, bool bInnerToOuter, int nSectorNum, float* pfCircle, float* pfVerts, int nDarkToBright, bool bStabilize, int nStabilizeWidth, int nSubPixDeg, float* pfMinDev, int nThreadBorderWidth) { return false; }
bool GraspLine(void* puchGray, int nWidth, int nStride, int nHeight, int nROIHalfWidth, int nROIHalfHeight, int nROICenterX, int nROICenterY, float fROIRotateAngle, int nSegNum, int nDenoiseWidth, int nScanLinePerGroup, int nContrastThreshold, int nDarkToBright, int nScanType, bool bStabilize, int nStabilizeWidth, int nSubPixDeg, void* pfResultLine, void* pfVerts) { return false; }
bool GraspLineSmart(void* puchGray, int nWidth, int nStride, int nHeight, int nROIHalfWidth, int nROIHalfHeight, int nROICenterX, int nROICenterY, float fROIRotateAngle, int nSegNum, int nDarkToBright, bool bStabilize, int nStabilizeWidth, int nSubPixDeg, float* pfResultLine, float* pfVerts, float* pfMinDev, int nThreadBorderWidth) { return false; }

/* Match scores: 0, no match. */
float countMatchGray8(int nTmplID, void* puchGray, int nWidth, int nStride, int nHeight, float fMaxRotation, float fShapeMatchRatio, float* pfRotate, float* pfOffX, float* pfOffY, int nMaxShapeNum, int nMaxContentNum, void* pnSearchROIRect) { return 0.0f; }
float findMark(void* puchGray, int nWidth, int nStride, int nHeight, void* puchTmpl, int nWidthTmpl, int nTmplStride, int nHeightTmpl, int nAccDeg, int nInaccuracyDeg, bool bUseMaskSrc, bool bUseMaskTmpl, bool bInverseSensative, int* pnX, int* pnY) { return 0.0f; }
float findMarkWidthSmallAngle(void* puchGray, int nWidth, int nStride, int nHeight, void* puchTmpl, int nWidthTmpl, int nTmplStride, int nHeightTmpl, int nAccDeg, int nInaccuracyDeg, bool bUseMaskSrc, bool bUseMaskTmpl, bool bInverseSensative, int* pnX, int* pnY, float* pfAngle) { return 0.0f; }

/* Template load: -1, the template is not taken. */
int loadTemplate(int nTmplID, void* puchGrayTemplate, int nWidthTmpl, int nStrideTmpl, int nHeightTmpl, int nBorderContrast, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI) { return -1; }

/* Conversions, filters and masks: the output buffers are left as they are. */
void adjustContrast(void* puchGray, int nWidth, int nStride, int nHeight, float fRatio) { }
void AdjustGray(void* puchGray, int nWidth, int nHeight, int nAddBrightness) { }
void applyMask2Bmp(void* puchGray, int nWidth, int nStride, int nHeight, void* puchMask, int nWidthMsk, int nMskStride, int nHeightMsk) { }
void applyROI2Bmp(void* puchGray, int nWidth, int nStride, int nHeight, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI) { }
void AutoThreshold(void* puchGray, int nWidth, int nHeight) { }
void correctFromMtxGray8(void* puchGray, void* puchDstGray, void* pfCorrectMatrix, int nWidth, int nHeight, bool bUseCuda) { }
void countAvgBrightnessGray8(void* puchGray, int nWidth, int nStride, int nHeight, int* pnVals, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI) { }
void createMask(void* puchMask, int nWidth, int nStride, int nHeight, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI) { }
void detectFlawWithContrast(void* puchGray, void* puchMono, int nWidth, int nStride, int nHeight, int nFlawWidth, int nContrast, int nMinThickness, bool bBrightDetail, bool bDarkDetail, bool bX, bool bY, int nAcc, void* puchMsk) { }
void detectFlawWithRepeatPattern(void* puchGray, void* puchMono, int nWidth, int nStride, int nHeight, int nContrast, int nAcc, float fThresh, void* puchMask) { }
void DIB2Gray(void* puchDIB, void* puchGrayAligned, int nWidth, int nHeight) { }
void DIB2GrayWidthSelectCr_HSV(void* puchDIB, void* puchGray, int nWidth, int nHeight, int nDIBStride, int nGrayStride, int nSelectR, int nSelectG, int nSelectB) { }
void DIB2MonoWidthSelectCr_HSV(void* puchDIB, void* puchMono, int nWidth, int nHeight, int nDIBStride, int nGrayStride, int nSelectR, int nSelectG, int nSelectB, float fRangeH, float fRangeS, float fRangeV) { }
void DIBGetBChannel(void* puchDIB, void* puchGray, int nWidth, int nHeight) { }
void DIBGetGChannel(void* puchDIB, void* puchGray, int nWidth, int nHeight) { }
void DIBGetRChannel(void* puchDIB, void* puchGray, int nWidth, int nHeight) { }
void erode(void* puchMono, int nWidth, int nHeight, int nTimes) { }
void erodeBorder(void* puchMono, int nWidth, int nStride, int nHeight, int nDir, int nTimes) { }
void erodeBrightArea(void* puchGray, int nWidth, int nStride, int nHeight, int nTimes) { }
void expand(void* puchMono, int nWidth, int nHeight, int nTimes) { }
void expandBorder(void* puchMono, int nWidth, int nStride, int nHeight, int nDir, int nTimes) { }
void expandBrightArea(void* puchGray, int nWidth, int nStride, int nHeight, int nTimes) { }
void extractBorder(void* puchGray, int nWidth, int nStride, int nHeight, bool bHer, bool bVer) { }
void FastBlur(void* puchGray, int nWidth, int nHeight, int nRadius) { }
void filterArea(void* puchMono, int nWidth, int nHeight, int nMinArea, int nMaxArea) { }
void filterDetail(void* puchGray, int nWidth, int nHeight, int nMaxDetailWidth, bool bHer, bool bVer, bool bBorderCut) { }
void findBorder(void* puchGray, int nWidth, int nStride, int nHeight, int nType, float fStrengthRatio) { }
void findDetail(void* puchGray, int nWidth, int nHeight, int nMaxDetailWidth, bool bHer, bool bVer, bool bBorderCut) { }
void findThreadObjects(void* puchGray, int nWidth, int nStride, int nHeight, int nMinContrast, int nMaxThreadGap, float fScale) { }
void fitHistogram(void* puchGray, int nWidth, int nHeight, float fBlackCut, float fWhiteCut) { }
void flip(void* puchGray, int nWidth, int nHeight, bool bHer, bool bVer) { }
void Gamma(void* puchGray, int nWidth, int nHeight, float fGamma) { }
void GaussianBlur(void* puchGray, int nWidth, int nHeight, float fSigma) { }
void getApproximateValue(void* puchGray16, int nWidth, int nStride, int nHeight, void* pnROIs, void* plfVals, int nROINum, int Type) { }
void getBarycenter(void* puchGray, int nWidth, int nStride, int nHeight, int nContrast, bool bFindBright, float* fX, float* fY, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI) { }
void getBarycenterOfBrightOrDarkArea(void* puchGray, int nWidth, int nStride, int nHeight, int nBackVal, bool bBright, bool bDark, int nMinContrast, float* fX, float* fY, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI) { }
void getDIBChannelAverage(void* puchDIB, int nWidth, int nStride, int nHeight, int nThresh, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI, int* nAvgR, int* nAvgG, int* nAvgB) { }
void getHistogram(void* puchGray, int nWidth, int nStride, int nHeight, int* pnVerts, int nVertNum, bool bHaveOKROI, bool bHaveNGROI, int* pnHistogram256) { }
void getMinOutBox(void* puchMono, int nWidth, int nStride, int nHeight, bool bLargeWidth, float* pfRtBuff) { }
void getRoundness(void* puchGray, int nWidth, int nStride, int nHeight, int nThresh, int nMaxNoiseWidth, bool bBlackBack, void* afCircles) { }
void getSubDIB(void* puchDIB, int nWidth, int nHeight, void* puchSubDIB, int nWidthSub, int nHeightSub, int nStartX, int nStartY) { }
void getSubDIBExt(void* puchDIB, int nWidth, int nHeight, void* puchSubDIB, int nWidthSub, int nHeightSub, int nCenX, int nCenY, float fAngle) { }
void getSubGray(void* puchGray, int nWidth, int nStride, int nHeight, void* puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY) { }
void getSubGray16(void* puchGray, int nWidth, int nStride, int nHeight, void* puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY) { }
void getSubGray16Ext(void* puchGray, int nWidth, int nStride, int nHeight, void* puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nCenX, int nCenY, float fAngle) { }
void getSubGrayExt(void* puchGray, int nWidth, int nStride, int nHeight, void* puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nCenX, int nCenY, float fAngle) { }
void Gray2BackContrast(void* puchGray, void* puchGrayBackContrast, int nWidth, int nStride, int nHeight, int nBackVal, bool bBright, bool bDark) { }
void Gray2DIB(void* puchGray, void* puchDIB, int nWidth, int nHeight) { }
void Gray2GrayAligned(void* puchGray, void* puchGrayAligned, int nWidth, int nHeight) { }
void Gray2Mono(void* puchGray, void* puchMono, int nWidth, int nStride, int nHeight, int nThreshold) { }
void GrayAligned2Gray(void* puchGrayAligned, void* puchGray, int nWidth, int nHeight) { }
void inverseGray(void* puchGray, int nWidth, int nHeight) { }
void MiddleValueExt(void* puchGray, int nWidth, int nStride, int nHeight, bool bHer, bool bVer, int nRadius) { }
void MiddleValueXYOr(void* puchGray, int nWidth, int nStride, int nHeight, bool bKeepBright, int nRadius) { }
void moveGray(void* puchGray, int nWidth, int nStride, int nHeight, int nOffX, int nOffY) { }
void offsetGray(void* puchGray, int nWidth, int nStride, int nHeight, int nOffset) { }
void pickColor(void* puchDIB, int nWidth, int nDIBStride, int nHeight, int nX, int nY, int nPickBoxWidth, int* pnR, int* pnG, int* pnB) { }
void RecognizeString(void* puchGray, int nWidth, int nStride, int nHeight, void* ppuchCharTmplBmp, void* pnCharTmplWidth, void* pnCharTmplStride, void* pnCharTmplHeight, void* pchTmplChars, int nCharTmplNum, int nCompareSize, int nSearchRange, void* pnROIs, void* pchResult, void* pfResultReliability, int nROINum) { }
void removeBorderAreas(void* puchMono, int nWidth, int nStride, int nHeight, bool bWhiteOrBlack) { }
void removeSmallAreas(void* puchMono, int nWidth, int nStride, int nHeight, int nMinSize, bool bWhiteOrBlack) { }
void scaleGray(void* puchGray, int nWidth, int nStride, int nHeight, void* puchDstGray, int nDstWidth, int nDstStride, int nDstHeight) { }
void scaleSmallDeg(void* puchDst, int nWidthDst, int nStrideDst, int nHeightDst, void* puchSrc, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg) { }
void SectorSpread(void* puchGray, int nWidth, int nStride, int nHeight, void* puchGrayDst, int nWidthDst, int nStrideDst, int nHeightDst, float fCenX, float fCenY, float fStartRadius, float fEndRadius, float fStartAngle, float fEndAngle) { }
void setSubDIB(void* puchDIB, int nWidth, int nHeight, void* puchSubDIB, int nWidthSub, int nHeightSub, int nStartX, int nStartY) { }
void setSubGray(void* puchGray, int nWidth, int nStride, int nHeight, void* puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY) { }
void setSubGrayExt(void* puchGray, int nWidth, int nStride, int nHeight, void* puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nCenterX, int nCenterY, float fAngle) { }
void ShadingCorrection(void* puchGray, int nWidth, int nStride, int nHeight, int nRadius) { }
void strengthBorder(void* puchGray, int nWidth, int nStride, int nHeight, float fRatio) { }
void subtractGray(void* puchGrayDst, void* puchGraySrc, int nWidth, int nStride, int nHeight) { }

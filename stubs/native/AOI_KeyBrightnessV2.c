/* Placeholder, replaced by the AOI_KeyBrightnessV2 stand-in. */
void aoi_placeholder(void) {}

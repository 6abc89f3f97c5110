void stub_placeholder(void){}

/* Stand-in for the Programmer's Toolbox header of the stand-in CVI installation (stubs/cvi). */
#ifndef TOOLBOX_HEADER
#define TOOLBOX_HEADER
#endif

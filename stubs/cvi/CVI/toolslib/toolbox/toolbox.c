/* Stand-in for the Programmer's Toolbox source of the stand-in CVI installation (stubs/cvi). */
#include "toolbox.h"

/* Stand-in for ss_conn_lib2.dll, the second version of the vendor's USB connectivity stack: the
   same exports as ss_conn_lib.dll, and, with no phone attached, the same answers. */
#include "ss_conn_lib.c"

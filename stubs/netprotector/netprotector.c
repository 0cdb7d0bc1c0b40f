/* Stand-in for the protector module, the licence and registration host, which can't be had
   here. No licence server is here: it refuses every registration and registers nothing. */
#include <stdio.h>

#ifdef _WIN32
__declspec(dllexport)
#endif
void ShowRegistrationWindow(void)
{
    fprintf(stderr, "Registration refused: no licence server is here.\n");
}

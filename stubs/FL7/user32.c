/* Stand-in for Windows' user32.dll: only SetForegroundWindow and ShowWindow, which the start
 * screen calls when a copy of the tool already runs. There are no Windows to raise here, so
 * both only return. Built into user32.dll beside the program. */
int SetForegroundWindow(void *window) { (void)window; return 1; }
int ShowWindow(void *window, int command) { (void)window; (void)command; return 1; }

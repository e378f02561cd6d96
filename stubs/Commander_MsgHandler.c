/* Stand-in for the message handler server that welbeRex's MessageHandler starts: it owns the
 * window "Commander - Message Handler" (a socket, as user32.c makes windows) and answers the six
 * registered messages. The capture host is not here, so while started the expected message
 * counts as the one received. */
#include "user32.c"

int main(void)
{
    const char *title = "Commander - Message Handler";
    unsigned msgOpen = RegisterWindowMessage("CB_Commander_MsgHandler_Open");
    unsigned msgStart = RegisterWindowMessage("CB_Commander_MsgHandler_Start");
    unsigned msgStop = RegisterWindowMessage("CB_Commander_MsgHandler_Stop");
    unsigned msgExpected = RegisterWindowMessage("CB_Commander_MsgHandler_Expected");
    unsigned msgLast = RegisterWindowMessage("CB_Commander_MsgHandler_Last");
    unsigned msgClose = RegisterWindowMessage("CB_Commander_MsgHandler_Close");
    intptr_t clients = 0, kernel = 0, expected = -1, result;
    struct window_request request;
    struct sockaddr_un addr;
    int server = socket(AF_UNIX, SOCK_STREAM, 0), client;

    mkdir(WINDOW_FOLDER, 0777);
    chmod(WINDOW_FOLDER, 0777);
    window_address(&addr, getpid());
    unlink(addr.sun_path);
    if (server < 0 || bind(server, (struct sockaddr *)&addr, sizeof addr) < 0 || listen(server, 8) < 0) {
        perror("Commander_MsgHandler");
        return 1;
    }
    for (;;) {
        if ((client = accept(server, NULL, NULL)) < 0) continue;
        if (read(client, &request, sizeof request) == sizeof request) {
            if (request.msg == WM_GETTEXT) {
                if (write(client, title, strlen(title)) < 0) perror("Commander_MsgHandler");
                close(client);
                continue;
            }
            result = 0;
            if (request.msg == msgOpen) result = ++clients;
            else if (request.msg == msgStart) { kernel = request.wParam; result = 1; }
            else if (request.msg == msgStop) { kernel = 0; result = 1; }
            else if (request.msg == msgExpected) { expected = request.wParam; result = 1; }
            else if (request.msg == msgLast) result = kernel ? expected : -1;
            else if (request.msg == msgClose) {
                unlink(addr.sun_path);
                result = 1;
            }
            if (write(client, &result, sizeof result) < 0) perror("Commander_MsgHandler");
            if (request.msg == msgClose) return 0;
        }
        close(client);
    }
}

# FTP peer of the tests: Debian's pyftpdlib on 127.0.0.1 at a free port (printed on the first
# line), one user with write access to a folder. Usage: ftpserver.py FOLDER USER PASSWORD
# SIZE also answers in ASCII mode, as most FTP servers do: FtpWebRequest sends SIZE without TYPE I.
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
    def ftp_SIZE(self, path):
        kept, self._current_type = self._current_type, "i"
        try:
            return FTPHandler.ftp_SIZE(self, path)
        finally:
            self._current_type = kept


authorizer = DummyAuthorizer()
authorizer.add_user(sys.argv[2], sys.argv[3], sys.argv[1], perm="elradfmw")
Handler.authorizer = authorizer
server = FTPServer(("127.0.0.1", 0), Handler)
print(server.address[1], flush=True)
server.serve_forever()

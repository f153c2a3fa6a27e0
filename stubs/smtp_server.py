"""Stand-in for the mail server that MailLib and SendTempPassword send through (Web.config SmtpHost, SmtpPort).

An SMTP server on aiosmtpd (Debian's python3-aiosmtpd) that requires STARTTLS and a log-in of one of the
given accounts, and delivers each mail into a Maildir. Mono's SmtpClient speaks TLS 1.0 only, so the
TLS context allows it.
Usage: smtp_server.py HOST PORT MAILDIR CERT_FILE KEY_FILE LOGIN:PASSWORD [LOGIN:PASSWORD ...]
"""
import ssl
import sys
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult


def main():
    host, port, maildir, cert, key = sys.argv[1], int(sys.argv[2]), sys.argv[3], sys.argv[4], sys.argv[5]
    accounts = {tuple(account.split(":", 1)) for account in sys.argv[6:]}

    def authenticator(server, session, envelope, mechanism, auth_data):
        login = (auth_data.login.decode("utf-8"), auth_data.password.decode("utf-8"))
        return AuthResult(success=login in accounts)

    context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    context.minimum_version = ssl.TLSVersion.TLSv1
    context.set_ciphers("DEFAULT:@SECLEVEL=0")
    context.load_cert_chain(cert, key)
    controller = Controller(Mailbox(maildir), hostname=host, port=port, tls_context=context, require_starttls=True,
                            authenticator=authenticator, auth_required=True)
    controller.start()
    threading.Event().wait()


if __name__ == "__main__":
    main()

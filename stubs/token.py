#!/usr/bin/env python3
"""Stand-in for the sign-in service, which is not rebuilt: prints an HS256 JWT signed with the key in
src/appsettings.json, for a local run.
Usage: stubs/token.py USER_ID APP_ID [PERMISSION ...]"""
import base64, hashlib, hmac, json, os, sys, time

jwt = json.load(open(os.path.join(os.path.dirname(__file__), "..", "src", "appsettings.json")))["Jwt"]
part = lambda d: base64.urlsafe_b64encode(json.dumps(d).encode()).rstrip(b"=").decode()
now = int(time.time())
body = part({"alg": "HS256", "typ": "JWT"}) + "." + part({
    "sub": sys.argv[1], "appId": sys.argv[2], "permission": sys.argv[3:], "iss": jwt["Issuer"],
    "aud": jwt["Audience"], "iat": now, "nbf": now, "exp": now + 3600})
sig = hmac.new(jwt["Key"].encode(), body.encode(), hashlib.sha256).digest()
print(body + "." + base64.urlsafe_b64encode(sig).rstrip(b"=").decode())

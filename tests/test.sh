#!/usr/bin/env bash
# Starts the site through start.sh and asks the handler as a client would.
cd "$(dirname "$0")/.."
setsid ./start.sh &
site=$!
trap 'kill -- -$site' EXIT
url=http://127.0.0.1:8080
for i in $(seq 120)
do
    curl -sf -o /dev/null "$url/CheckLicense.ashx" && break
    sleep 1
done
passed=0
failed=0
check()
{
    local name=$1 expected=$2
    shift 2
    local answer=$(curl -s --max-time 60 "$@")
    if [ "$answer" = "$expected" ]
    then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        echo "FAIL $name: got '$answer', expected '$expected'"
    fi
}
check "job" "no license: Bob of Acme for product type 3" "$url/CheckLicense.ashx?username=Bob&companyname=Acme&producttype=3"
check "non-ASCII form post" "no license: 张三 of Acme for product type 1" --data-urlencode "username=张三" -d "companyname=Acme&producttype=1" "$url/CheckLicense.ashx"
check "empty company" "null para input." "$url/CheckLicense.ashx?username=Bob&companyname=&producttype=3"
check "missing product type" "product type error: 0" "$url/CheckLicense.ashx?username=Bob&companyname=Acme"
check "no Bin folder" "Cannot load dll." "$url/tests/CheckLicense.ashx?username=Bob&companyname=Acme&producttype=3"
echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
